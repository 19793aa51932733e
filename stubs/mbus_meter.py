#!/usr/bin/env python3
# Stand-in for an M-Bus meter on an RS232 line, for the program's COM port test (btn_TestCOM1).
# It opens a pseudo-terminal and prints the slave path (the port to type in the program) on its
# first line. A long frame with good framing and check byte that selects this meter (CI 0x52,
# secondary address, F nibbles are wildcards) gets the ACK 0xE5; REQ_UD2 (10 5B/7B A CS 16) to its
# primary address, or to 0xFD once selected, gets an RSP_UD long frame built from the data below.
# --mode silent: no answers; badcheck: RSP_UD with a wrong check byte; badlength: RSP_UD with
# wrong length bytes. It runs until killed.
import argparse, os, pty, termios

SERIAL = 10038235            # identification number, 8 BCD digits
MANUFACTURER = 'TST'         # three letters, 5 bits each (1 = 'A')
VERSION, MEDIUM = 0x01, 0x07  # medium 0x07: water
PRIMARY = 0x01
VOLUME, VOLUME_DUE = 123456, 120034  # litres (VIF 0x13: 0.001 m3), now and at the due date

parser = argparse.ArgumentParser(description='M-Bus meter stand-in on a pty')
parser.add_argument('--mode', choices=['ok', 'silent', 'badcheck', 'badlength'], default='ok')
mode = parser.parse_args().mode


def bcd(number, size):
    return bytes.fromhex('%0*d' % (2 * size, number))[::-1]


manufacturer = sum((ord(c) - 64) << (10 - 5 * i) for i, c in enumerate(MANUFACTURER)).to_bytes(2, 'little')
secondary = bcd(SERIAL, 4) + manufacturer + bytes([VERSION, MEDIUM])
access = 0
selected = False


def matches(selection):
    return all(s in (0xF, o) for a, b in zip(selection, secondary) for s, o in ((a >> 4, b >> 4), (a & 15, b & 15)))


def rsp_ud():
    global access
    access = (access + 1) & 0xFF
    data = (bytes([0x08, PRIMARY, 0x72]) + secondary + bytes([access, 0x00, 0x00, 0x00])
            + bytes([0x0C, 0x78]) + bcd(SERIAL, 4)                          # fabrication number
            + bytes([0x04, 0x13]) + VOLUME.to_bytes(4, 'little')            # volume
            + bytes([0x44, 0x13]) + VOLUME_DUE.to_bytes(4, 'little'))       # volume, storage 1
    length = len(data) - (1 if mode == 'badlength' else 0)
    check = (sum(data) + (1 if mode == 'badcheck' else 0)) & 0xFF
    return bytes([0x68, length, length, 0x68]) + data + bytes([check, 0x16])


master, slave = pty.openpty()  # the slave stays open here too, so reads on master never see EIO
attributes = termios.tcgetattr(slave)
attributes[0] &= ~(termios.ICRNL | termios.IXON | termios.ISTRIP)
attributes[1] &= ~termios.OPOST
attributes[3] &= ~(termios.ECHO | termios.ICANON | termios.ISIG | termios.IEXTEN)
termios.tcsetattr(slave, termios.TCSANOW, attributes)
print(os.ttyname(slave), flush=True)

buffer = b''
while True:
    buffer += os.read(master, 256)
    while buffer:
        if buffer[0] == 0x10:
            if len(buffer) < 5:
                break
            frame, buffer = buffer[:5], buffer[5:]
            if (frame[4] == 0x16 and frame[3] == (frame[1] + frame[2]) & 0xFF and frame[1] & 0xDF == 0x5B
                    and (frame[2] == PRIMARY or (frame[2] == 0xFD and selected)) and mode != 'silent'):
                os.write(master, rsp_ud())
        elif buffer[0] == 0x68:
            if len(buffer) < 4 or len(buffer) < buffer[1] + 6:
                break
            frame, buffer = buffer[:buffer[1] + 6], buffer[buffer[1] + 6:]
            if (frame[2] == frame[1] and frame[3] == 0x68 and frame[-1] == 0x16
                    and frame[-2] == sum(frame[4:-2]) & 0xFF and frame[4] & 0xDF == 0x53):
                if frame[6] == 0x52:
                    selected = frame[5] == 0xFD and len(frame) == 17 and matches(frame[7:15])
                if (frame[5] == PRIMARY or selected) and mode != 'silent':
                    os.write(master, b'\xe5')
        else:
            buffer = buffer[1:]
