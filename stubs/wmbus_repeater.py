#!/usr/bin/env python3
"""Stand-in for the WMBus repeater: the real one is a radio receiver on a USB serial port that
keeps a list of the wireless meters it hears. This script opens a pseudo-terminal, prints the
path of its slave side on its first line (give it to the program as the repeater's COM port)
and answers the program's device-list request from its own list of meters, until killed.

Protocol (the program's WMBUS.devlistread; lines end in CR LF):
  program -> repeater  "LIST"
  repeater -> program  one line per meter "SNR;TSTAMP;SRV;TINT;SIGNAL;STATUS;ACCESS", then "END"
SNR serial number (8 digits); TSTAMP last reception, seconds since 1970 UTC; SRV six hex digits,
the M-Bus manufacturer code (three letters, 5 bits each, 'A' = 1) then the version byte; TINT
transmission interval in seconds; SIGNAL RSSI in dBm; STATUS status byte; ACCESS access number.
The meters "transmit" every TINT seconds from the script's start: the time stamp and the access
number are worked out from that.
Usage: python3 stubs/wmbus_repeater.py
"""
import os, pty, sys, time, tty

# serial, manufacturer letters, version, TInt (s), RSSI (dBm), status, phase (s)
METERS = [
    ("12345678", "ABC", 1, 30, -67, 0x00, 3),
    ("23456789", "DEF", 2, 60, -81, 0x00, 17),
    ("34567890", "ABC", 1, 120, -92, 0x04, 41),
]
START = time.time()


def manufacturer(letters):
    code = 0
    for c in letters:
        code = code << 5 | (ord(c) - 64)
    return code


def entry(serial, letters, version, tint, rssi, status, phase):
    now = time.time()
    heard = max(0, int((now - START - phase) // tint))
    stamp = int(START + phase + heard * tint)
    srv = manufacturer(letters) << 8 | version
    return "%s;%d;%06X;%d;%d;%d;%d" % (serial, stamp, srv, tint, rssi, status, (phase + heard) & 0xFF)


def main():
    master, slave = pty.openpty()
    tty.setraw(slave)  # the slave stays open here too, so the program may close and reopen it
    print(os.ttyname(slave), flush=True)
    pending = b""
    while True:
        try:
            pending += os.read(master, 256)
        except OSError:
            time.sleep(0.1)
            continue
        while b"\n" in pending:
            line, pending = pending.split(b"\n", 1)
            if line.strip() == b"LIST":
                answer = [entry(*m) for m in METERS] + ["END"]
                os.write(master, ("\r\n".join(answer) + "\r\n").encode())
                print("LIST: %d meters" % len(METERS), file=sys.stderr, flush=True)


if __name__ == "__main__":
    main()
