using System;
using System.Collections.Generic;
using PritaNoService.Util;

namespace PritaNoService.ButtonConfigurations
{
    /// <summary>
    /// Toggles mute on every audio session matching any listed program.
    /// </summary>
    public class MutePrograms : ButtonConfiguration
    {
        public override string effectType { get; set; } = "MutePrograms";
        public override string displayName { get; set; } = "Mute Program(s)";

        private ProgramEntry[] _programs;
        public ProgramEntry[] programs
        {
            get
            {
                return _programs;
            }
            set
            {
                _programs = value;
            }
        }
        public override void HandleButtonDown(string deviceId)
        {
            List<bool> values = new List<bool>();

            // Store each CURRENT state of muting. If user selects two or more programs, and mutes all the programs, 
            // the second program's state will try to toggle to the same state as the previous mute state
            foreach (var session in integrations.AudioManager.AudioSessions)
            {
                values.Add(session.IsMuted);
            }

            // Each matching session flips from the state captured above, so a session matched by
            // two entries ends muted once rather than flipping back.
            foreach (ProgramEntry program in programs ?? new ProgramEntry[0])
            {
                int counter = 0;

                foreach (var session in integrations.AudioManager.AudioSessions)
                {
                    // Counter stays aligned with values only while AudioSessions returns the same
                    // sessions in the same order as the first pass.
                    // An entry without an install location is matched by its display name alone.
                    if ((!string.IsNullOrEmpty(program.installLocation) && session.FilePath.Contains(program.installLocation)) || session.Name.Equals(program.displayName))
                    {
                        session.IsMuted = !values[counter];
                    }

                    counter++;
                }
            } 
        }
        public override void HandleButtonUp(string deviceId)
        {

        }
    }
}
