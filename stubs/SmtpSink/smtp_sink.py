"""Stand-in for the support mail server (mail.support.example:25): a minimal SMTP sink in the
Python standard library that accepts every message and stores it as <outdir>/<n>.eml.
Usage: python3 smtp_sink.py [host=127.0.0.1] [port=25] [outdir=./mail]"""
import asyncio, os, sys, time

HOST, PORT, OUT = (sys.argv + [None] * 4)[1:4]
HOST, PORT, OUT = HOST or "127.0.0.1", int(PORT or 25), OUT or "mail"


async def session(reader, writer):
    def reply(line):
        writer.write((line + "\r\n").encode())

    reply("220 smtp-sink ready")
    while True:
        line = await reader.readline()
        if not line:
            break
        cmd = line.decode("latin-1").strip().upper()
        if cmd.startswith("DATA"):
            reply("354 end with <CRLF>.<CRLF>")
            data = []
            while True:
                chunk = await reader.readline()
                if chunk in (b".\r\n", b".\n", b""):
                    break
                data.append(chunk[1:] if chunk.startswith(b"..") else chunk)
            name = os.path.join(OUT, "%d.eml" % time.time_ns())
            with open(name, "wb") as f:
                f.write(b"".join(data))
            print("stored", name, flush=True)
            reply("250 OK")
        elif cmd.startswith("QUIT"):
            reply("221 bye")
            break
        else:  # EHLO/HELO, MAIL, RCPT, RSET, NOOP
            reply("250 OK")
        await writer.drain()
    await writer.drain()
    writer.close()


async def main():
    os.makedirs(OUT, exist_ok=True)
    server = await asyncio.start_server(session, HOST, PORT)
    print("smtp sink on %s:%d -> %s" % (HOST, PORT, OUT), flush=True)
    async with server:
        await server.serve_forever()

asyncio.run(main())
