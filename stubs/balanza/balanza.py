#!/usr/bin/env python3
"""Stand-in for a serial scale (balanza), a device; not a real scale.

    python3 stubs/balanza/balanza.py PUERTO TIPO PESO

Makes a pseudo-terminal pair with socat, PUERTO for the program and PUERTO.balanza for this
script, and answers each request of scale type TIPO with that type's frame carrying PESO, laid
out where ComunicacionSerial.armarPeso* reads it. Stops with Ctrl-C or kill.
"""
import os
import signal
import subprocess
import sys
import time

PEDIDOS = {11: b"R45F04,00\n", 12: b"R45F04,00\n", 2: b"W", 3: b"P", 6: b"\x05\x11", 4: b"\x05\x12"}


def trama(tipo, peso):
    if tipo in (11, 12):
        # armarPeso1: text after ':', fields split by '.', "W=" weight in hex, "w=" its decimals
        return ("R45F04,00:W=%X.w=3.\r\n" % round(peso * 1000)).encode()
    if tipo == 2:
        # armarPeso2: two digits before the first '.', three after
        return ("\x02%06.3f\r" % peso).encode()
    if tipo == 3:
        # armarPesoLetraP: bytes 2 to 6, a frame holding " lb\r"
        return ("\x02 %05.2f lb\r" % peso).encode()
    if tipo == 6:
        # armarPeso6: byte 0 is 01, byte 3 a space, bytes 4 to 9 the weight
        return ("\x01\x02S %06.3fkg\x03" % peso).encode()
    # tipo 4, armarPeso0512: 37 bytes, the weight in bytes 14 to 20
    return ("\x02" + "S0512 ESTABLE" + "%07.3f" % peso + " kg".ljust(16)).encode()


def main():
    puerto, tipo, peso = sys.argv[1], int(sys.argv[2]), float(sys.argv[3])
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    socat = subprocess.Popen(["socat", "PTY,link=%s,raw,echo=0" % puerto, "PTY,link=%s.balanza,raw,echo=0" % puerto])
    try:
        while not os.path.exists(puerto + ".balanza"):
            time.sleep(0.05)
        fd = os.open(puerto + ".balanza", os.O_RDWR | os.O_NOCTTY)
        recibido = b""
        while True:
            recibido += os.read(fd, 64)
            if recibido.endswith(PEDIDOS[tipo]):
                os.write(fd, trama(tipo, peso))
                recibido = b""
    except KeyboardInterrupt:
        pass
    finally:
        socat.terminate()


if __name__ == "__main__":
    main()
