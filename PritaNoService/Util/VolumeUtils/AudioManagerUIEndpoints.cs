/*
 * Turns the UI's "input-devices", "output-devices" and "audio-sessions" requests, and the audio
 * manager's change events, into outgoing messages under those same names. Each message carries a
 * freshly built full snapshot: device lists become name and ID summaries, and sessions become one
 * program entry per grouping value. Summaries are built from whatever the manager's lists hold at
 * send time, so no state is kept here besides the two references set in the constructor.
 */
using CSCore.CoreAudioAPI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PritaNoService.Util.VolumeUtils
{
    public class AudioManagerUIEndpoints
    {
        private IAudioManager audioManager;
        private UICommunicator communicator;

        /// <summary>
        /// Request handlers and change events both resend the full list for the affected kind
        /// rather than a delta.
        /// </summary>
        public AudioManagerUIEndpoints(UICommunicator communicator, IAudioManager audioManager)
        {
            this.audioManager = audioManager;
            this.communicator = communicator;

            // The request body is ignored; every request is answered with the current full list.
            communicator.RegisterListener("input-devices", (body) =>
            {
                SendInputDevices();
            });

            communicator.RegisterListener("output-devices", (body) =>
            {
                SendOutputDevices();
            });

            communicator.RegisterListener("audio-sessions", (body) =>
            {
                SendAudioSessions();
            });

            // The manager removes a disconnected device from its list before raising
            // DeviceDisconnected, so the list resent here already leaves that device out.
            audioManager.DeviceConnected += DeviceChange;
            audioManager.DeviceDisconnected += DeviceChange;
            audioManager.SessionAdded += SessionChange;
            audioManager.SessionRemoved += SessionChange;
            audioManager.DeviceUpdated += DeviceUpdated;
        }
        
        /// <summary>
        /// Capture devices fall into the else branch, so any non-render data flow is sent as an
        /// input device.
        /// </summary>
        private void DeviceUpdated(object sender, IAudioDevice e)
        {
            if (e.DataFlow == DataFlow.Render)
            {
                SendOutputDevices();
            } else
            {
                SendInputDevices();
            }
        }

        private void SessionChange(object sender, IAudioSession session)
        {
            SendAudioSessions();
        }

        private void DeviceChange(object sender, IAudioDevice device)
        {
            if (device.DataFlow == DataFlow.Render)
            {
                SendOutputDevices();
            }
            else
            {
                SendInputDevices();
            }
        }

        private void SendInputDevices()
        {
            List<AudioDeviceSummary> deviceList = BuildDeviceSummaries(audioManager.InputDevices);
            communicator.WriteMessage(new MessageBase("input-devices", new DeviceList(deviceList)));
        }

        private void SendOutputDevices()
        {
            List<AudioDeviceSummary> deviceList = BuildDeviceSummaries(audioManager.OutputDevices);
            communicator.WriteMessage(new MessageBase("output-devices", new DeviceList(deviceList)));
        }

        private void SendAudioSessions()
        {
            // Group audio sessions by grouping param, since a lot of these are duplicates
            var groupedSessions = audioManager.AudioSessions
                .Where(session => !session.IsSystemSound)
                .GroupBy(session => session.GroupingParam);

            // Collect system sounds separately
            var systemSounds = audioManager.AudioSessions
                .Where(session => session.IsSystemSound);

            List<ProgramEntry> programs = new List<ProgramEntry>();

            foreach (var sessionGroup in groupedSessions)
            {
                // Only the first session of each group supplies the entry's name and path.
                // Example: two sessions sharing one grouping value produce a single program entry,
                // taken from whichever of them comes first in the manager's list.
                var session = sessionGroup.ElementAt(0);
                programs.Add(new ProgramEntry(session.Name, session.FilePath));
            }

            // Only send one sound for system sounds
            if(systemSounds.Count() > 0)
            {
                // The system-sound entry is sent with an empty path instead of the session's file
                // path. Any number of system-sound sessions collapses into this one entry.
                var systemSound = systemSounds.ElementAt(0);
                programs.Add(new ProgramEntry(systemSound.Name, ""));
            }

            // With no sessions at all, an empty program list is still sent, so the UI can clear
            // its view.
            communicator.WriteMessage(new MessageBase("audio-sessions", new ProgramList(programs)));
        }

        private List<AudioDeviceSummary> BuildDeviceSummaries(IEnumerable<IAudioDevice> devices)
        {
            List<AudioDeviceSummary> result = new List<AudioDeviceSummary>();
            // Summaries follow the manager's list order, and devices sharing a name are kept as
            // separate entries with their own IDs.
            foreach(var device in devices)
            {
                result.Add(new AudioDeviceSummary(device.Name, device.Id));
            }
            return result;
        }
    }
}
