#!/usr/bin/env python3
"""Stand-in for BralaRel's ClsFunc.PostProcessEndMsg under Mono/X11: posts the close message to the
windows of a running program. Usage: postclose.py PID
Reads the program's DISPLAY and XAUTHORITY from /proc/PID/environ and sends WM_DELETE_WINDOW (which
Mono's WinForms delivers to the form as WM_CLOSE) to every top-level window of that display."""
import ctypes as C, os, sys

pid = sys.argv[1]
env = dict(v.split("=", 1) for v in open("/proc/%s/environ" % pid).read().split("\0") if "=" in v)
os.environ["XAUTHORITY"] = env.get("XAUTHORITY", "")
x = C.cdll.LoadLibrary("libX11.so.6")
x.XOpenDisplay.restype = C.c_void_p
x.XOpenDisplay.argtypes = [C.c_char_p]
x.XDefaultRootWindow.restype = C.c_ulong
x.XDefaultRootWindow.argtypes = [C.c_void_p]
x.XInternAtom.restype = C.c_ulong
x.XInternAtom.argtypes = [C.c_void_p, C.c_char_p, C.c_int]
x.XQueryTree.argtypes = [C.c_void_p, C.c_ulong, C.POINTER(C.c_ulong), C.POINTER(C.c_ulong),
                         C.POINTER(C.POINTER(C.c_ulong)), C.POINTER(C.c_uint)]
x.XSendEvent.argtypes = [C.c_void_p, C.c_ulong, C.c_int, C.c_long, C.c_void_p]
x.XFlush.argtypes = x.XCloseDisplay.argtypes = [C.c_void_p]

class ClientMessage(C.Structure):
    _fields_ = [("type", C.c_int), ("serial", C.c_ulong), ("send_event", C.c_int), ("display", C.c_void_p),
                ("window", C.c_ulong), ("message_type", C.c_ulong), ("format", C.c_int),
                ("data", C.c_long * 5), ("pad", C.c_long * 12)]

d = x.XOpenDisplay(env["DISPLAY"].encode())
if not d:
    sys.exit("cannot open display " + env["DISPLAY"])
root, parent, kids, n = C.c_ulong(), C.c_ulong(), C.POINTER(C.c_ulong)(), C.c_uint()
x.XQueryTree(d, x.XDefaultRootWindow(d), C.byref(root), C.byref(parent), C.byref(kids), C.byref(n))
protocols = x.XInternAtom(d, b"WM_PROTOCOLS", 0)
delete = x.XInternAtom(d, b"WM_DELETE_WINDOW", 0)
for i in range(n.value):
    ev = ClientMessage(type=33, window=kids[i], message_type=protocols, format=32)
    ev.data[0] = delete
    x.XSendEvent(d, kids[i], 0, 0, C.byref(ev))
x.XFlush(d)
x.XCloseDisplay(d)
