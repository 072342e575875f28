#!/usr/bin/env python3
"""Stand-in for the USB Clipboard device, which does not exist here.

Each copier that opens the device (CreateFile in winapi.c) connects to this program's Unix socket, named by
USBC_DEVICE_SOCKET or the first argument, and is one PC. The answers are computed from what the PCs send, as
USBClipboardDeviceInterface and USBMessageCompiler expect them (DESIGN.md, "The device protocol"):
vendor requests come in as control transfers, answers go out as bytes on the PC's interrupt pipe and as the data
of a later control read, and the sender's bulk OUT data goes to the other PCs' bulk IN, at USB full speed.

A request is op (C control out, c control in, I interrupt read, b bulk read, B bulk write), bRequest, a 32-bit
length and, for C and B, that many bytes; the answer is a status byte, a 32-bit length and the bytes read.
Reads answer at once with what there is, possibly nothing.
"""
import os
import signal
import socket
import struct
import sys
import threading
import time

RESET, SET_ID, SET_INFO, SET_KEY, COPY = 0x00, 0x01, 0x03, 0x04, 0x05
GET_LIST, GET_INFO, GET_KEY = 0x82, 0x83, 0x84
SIZE_ID, SIZE_INFO = 8, 32
BULK_BYTES_PER_SECOND = 1000000     # About what a full-speed USB device moves

lock = threading.Lock()
pcs = []
waiting = []                        # (asker, owner, request): info or key asked of a PC that has not sent it yet


class PC:
    def __init__(self):
        self.id = None
        self.values = {GET_INFO: None, GET_KEY: None}   # The PC's info and key, as it sent them
        self.interrupt = bytearray()
        self.bulk_in = bytearray()
        self.control_in = {}                            # Data of the next control read, by request


def others(pc):
    return [other for other in pcs if other is not pc and other.id is not None]


def answer(asker, owner, request):
    value = owner.values[request]
    asker.control_in[request] = value
    asker.interrupt += bytes([0x00, request, request & 0x7F, len(value)]) + owner.id


def control_out(pc, request, data):
    if request == RESET:
        pc.bulk_in.clear()
        pc.control_in.clear()
        waiting[:] = [entry for entry in waiting if entry[0] is not pc]
    elif request == SET_ID and len(data) == SIZE_ID:
        if pc.id is None:                                   # Announced once, when the PC registers on connecting
            for other in others(pc):
                other.interrupt += bytes([SET_ID]) + bytes(data)
        pc.id = bytes(data)
    elif request == GET_LIST:
        ids = b"".join(other.id for other in others(pc))
        pc.control_in[GET_LIST] = ids
        pc.interrupt += bytes([0x00, GET_LIST, len(ids) % 256, len(ids) // 256])
    elif request in (GET_INFO, GET_KEY) and len(data) == SIZE_ID:
        owner = next((other for other in others(pc) if other.id == bytes(data)), None)
        if owner is None:
            return False
        if owner.values[request] is not None:
            answer(pc, owner, request)
        else:
            waiting.append((pc, owner, request))
            owner.interrupt.append(request)
    elif request in (SET_INFO, SET_KEY) and len(data) == SIZE_INFO:
        asked = request | 0x80
        pc.values[asked] = bytes(data)
        for entry in [entry for entry in waiting if entry[1] is pc and entry[2] == asked]:
            waiting.remove(entry)
            answer(entry[0], pc, asked)
    elif request == COPY and len(data) == SIZE_ID:
        pc.interrupt += bytes([0x00, COPY])
        for other in others(pc):
            other.interrupt += bytes([COPY]) + bytes(data)
    else:
        return False
    return True


def take(buffer, length):
    data = bytes(buffer[:length])
    del buffer[:length]
    return data


def receive(connection, length):
    data = bytearray()
    while len(data) < length:
        chunk = connection.recv(length - len(data))
        if not chunk:
            raise ConnectionError("closed")
        data += chunk
    return bytes(data)


def serve(connection):
    pc = PC()
    with lock:
        pcs.append(pc)
    try:
        while True:
            op, request, length = struct.unpack("<cBI", receive(connection, 6))
            data = receive(connection, length) if op in (b"C", b"B") else b""
            if op == b"B":
                time.sleep(length / BULK_BYTES_PER_SECOND)
            with lock:
                ok, reply = True, b""
                if op == b"C":
                    ok = control_out(pc, request, data)
                elif op == b"c":
                    reply = pc.control_in.get(request, b"")[:length]
                elif op == b"I":
                    reply = take(pc.interrupt, length)
                elif op == b"b":
                    reply = take(pc.bulk_in, length)
                elif op == b"B":
                    for other in others(pc):
                        other.bulk_in += data
                else:
                    ok = False
            connection.sendall(struct.pack("<BI", 1 if ok else 0, len(reply)) + reply)
    except (ConnectionError, OSError, struct.error):
        pass
    finally:
        with lock:
            pcs.remove(pc)
            waiting[:] = [entry for entry in waiting if pc not in entry[:2]]
        connection.close()


def main():
    path = sys.argv[1] if len(sys.argv) > 1 else os.environ.get("USBC_DEVICE_SOCKET")
    if not path:
        sys.exit("usage: device.py SOCKET (or set USBC_DEVICE_SOCKET)")
    if os.path.exists(path):
        os.unlink(path)
    server = socket.socket(socket.AF_UNIX, socket.SOCK_STREAM)
    server.bind(path)
    server.listen()

    def stop(signum, frame):
        os.unlink(path)
        os._exit(0)

    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    while True:
        connection, _ = server.accept()
        threading.Thread(target=serve, args=(connection,), daemon=True).start()


if __name__ == "__main__":
    main()
