#!/usr/bin/env python3
"""Stand-in for the three-output power supply on its serial port; not the device itself.

It opens a raw pseudo-terminal pair, links the program's end at the path given as its one
argument and speaks the register map of README on the other end: it answers read commands with its
ten registers, stores write commands and acknowledges them, and prints a line for each command.
Run: python3 stubs/supply.py /tmp/supply   (stop it with Ctrl-C)
"""
import os
import pty
import struct
import sys
import tty

REGISTERS = 10
NAMES = ["input cutoff"] + [f"output {n} {what}" for n in (1, 2, 3) for what in ("flags", "voltage", "current limit")]


def packet(descriptor, address, data=b""):
    body = b"snp" + bytes([descriptor, address]) + data
    return body + (sum(body) & 0xFFFF).to_bytes(2, "big")


def show(register, value):
    if register % 3 == 1:
        return f"{NAMES[register]}: enabled {value[0]}, low-current {value[1]}, cutoff override {value[2]}"
    return f"{NAMES[register]}: {struct.unpack('>f', value)[0]:.2f}"


class Supply:
    def __init__(self):
        self.registers = [struct.pack(">f", 11.0)]
        for enabled, low_current, volts, amps in ((1, 0, 5.0, 2.0), (1, 1, 3.3, 0.5), (0, 0, 12.0, 1.5)):
            self.registers += [bytes([enabled, low_current, 0, 0]), struct.pack(">f", volts), struct.pack(">f", amps)]
        self.buffer = b""

    def receive(self, data):
        """Takes the bytes read and returns the replies to every whole packet among them."""
        self.buffer += data
        replies = b""
        while True:
            start = self.buffer.find(b"snp")
            if start < 0:
                self.buffer = self.buffer[-2:]
                return replies
            self.buffer = self.buffer[start:]
            if len(self.buffer) < 7:
                return replies
            descriptor, address = self.buffer[3], self.buffer[4]
            has_data, batch, count = descriptor & 0x80, descriptor & 0x40, (descriptor >> 2) & 0x0F
            length = 7 + (count * 4 if batch else 4) if has_data else 7
            if len(self.buffer) < length:
                return replies
            raw, self.buffer = self.buffer[:length], self.buffer[length:]
            if sum(raw[:-2]) & 0xFFFF != int.from_bytes(raw[-2:], "big"):
                print("dropped a packet with a bad checksum", flush=True)
                continue
            replies += self.command(has_data, batch, count if batch else 1, address, raw[5:-2])

    def command(self, has_data, batch, count, address, data):
        if address + count > REGISTERS:
            print(f"refused: {count} registers from {address} run past register {REGISTERS - 1}", flush=True)
            return packet(0x01, address)
        if not has_data:
            print(f"read {count} registers from {address}", flush=True)
            return packet(0x80 | batch | (count << 2 if batch else 0), address, b"".join(self.registers[address:address + count]))
        print(f"write {count} registers from {address}:", flush=True)
        for i in range(count):
            self.registers[address + i] = data[i * 4:i * 4 + 4]
            print("  " + show(address + i, self.registers[address + i]), flush=True)
        return packet(0x00, address)


def main():
    if len(sys.argv) != 2:
        sys.exit("usage: supply.py PATH")
    path = sys.argv[1]
    master, slave = pty.openpty()
    tty.setraw(master)
    tty.setraw(slave)
    if os.path.lexists(path):
        os.unlink(path)
    os.symlink(os.ttyname(slave), path)
    print(path, flush=True)
    supply = Supply()
    # The slave end stays open here too, so the program may close and reopen its port.
    try:
        while True:
            os.write(master, supply.receive(os.read(master, 1024)))
    except KeyboardInterrupt:
        pass
    finally:
        os.unlink(path)


if __name__ == "__main__":
    main()
