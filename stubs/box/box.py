#!/usr/bin/env python3
"""Stand-in for the control box (5 knobs, 5 buttons, 5 rings of 3 RGB lights): the box's serial
protocol on a pseudo-terminal, linked as COMn in the current folder, where the service opens it.
While plugged in it keeps a device entry (DeviceID, Name) in the folder PRITANO_DEVICES names,
which the System.Management stand-in lists and watches.

Commands on stdin, one a line:  knob K V  (knob K, 0-4, to V percent, 0-100)
                                down B    (button B, 0-4, pressed)
                                up        (the button last pressed released)
                                unplug
Every light frame that changes is printed on stderr as 15 RGB triples, knob 0 light 0 first.

Usage: box.py COMn DEVICE_ID"""
import json
import os
import select
import sys
import tty

port, device_id = sys.argv[1], sys.argv[2]
knobs = [0, 0, 0, 0, 0]
master, slave = os.openpty()
tty.setraw(slave)
if os.path.lexists(port):
    os.remove(port)
os.symlink(os.ttyname(slave), port)
entry = os.path.join(os.environ.get("PRITANO_DEVICES", "."), device_id + ".json")
with open(entry, "w") as f:
    json.dump({"DeviceID": "USB\\VID_2341&PID_B534\\" + device_id, "Name": "PritaNo box (%s)" % port}, f)


def say(line):
    sys.stderr.write("[box] %s\n" % line)
    sys.stderr.flush()


def send(data):
    os.write(master, bytes(data))


def send_knob(k):
    raw = round(knobs[k] * 1023 / 100)
    send([0xFF, 0xFE, 0x03, k, raw >> 8, raw & 0xFF])


say("%s plugged in on %s" % (device_id, port))
received = b""
lights = None
running = True
while running:
    ready, _, _ = select.select([master, sys.stdin], [], [])
    if master in ready:
        received += os.read(master, 4096)
        while True:
            start = received.find(b"\xfe")
            if start < 0:
                received = b""
                break
            received = received[start:]
            if len(received) < 3:
                break
            if received[1:3] == b"\x01\xff":
                send([0xFF, 0xFE, 0x01] + list((device_id + "\n").encode()))
                for k in range(5):
                    send_knob(k)
                received = received[3:]
            elif received[1] == 0x05:
                if len(received) < 48:
                    break
                frame = received[2:47]
                if frame != lights:
                    lights = frame
                    say("lights " + " ".join("%d,%d,%d" % tuple(frame[i:i + 3]) for i in range(0, 45, 3)))
                received = received[48:]
            else:
                received = received[1:]
    if sys.stdin in ready:
        line = sys.stdin.readline()
        words = line.split()
        if not words:
            running = line != ""
        elif words[0] == "unplug":
            running = False
        elif words[0] == "knob":
            knobs[int(words[1])] = max(0, min(100, float(words[2])))
            send_knob(int(words[1]))
        elif words[0] == "down":
            send([0xFF, 0xFE, 0x07, int(words[1])])
        elif words[0] == "up":
            send([0xFF, 0xFE, 0x02])

os.remove(entry)
os.remove(port)
say("%s unplugged" % device_id)
