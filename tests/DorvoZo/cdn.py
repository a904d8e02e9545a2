#!/usr/bin/env python3
"""Test data for DorvoZo (003): a CDN folder and a run folder.

  cdn.py online  CDN_ROOT RUN_DIR BIN_DIR [TERM_ID]   CDN data + run folder for the online update
  cdn.py offline RUN_DIR BIN_DIR                      run folder for the offline update (Files\\)

Update files are a 100-byte header (version 0/10, MD5 10/30, date 40/20, size 60/20, extension
80/20, space padded; MD5 = Base64 of the content's MD5) followed by the gzip of the content, as
ClsHttp.GetEncFileData and ClsFile.MakeDecFile read them. The program is copied to RUN_DIR/app;
BralaRel.exe and RallaRel.exe there are placeholders that log their arguments to started.log.
Run it from RUN_DIR (its C:\\BralaRel\\... paths are relative to the working folder under Mono).
"""
import base64, glob, gzip, hashlib, os, shutil, sys, time

PLACEHOLDER = '#!/bin/sh\necho "$(basename "$0") $*" >> "$(dirname "$0")/started.log"\n'


def enc(data, ext, md5=None):
    md5 = md5 or base64.b64encode(hashlib.md5(data).digest()).decode()
    head = ''.ljust(10) + md5.ljust(30) + time.strftime('%Y%m%d%H%M%S').ljust(20) + str(len(data)).ljust(20) + ext.ljust(20)
    return head.encode() + gzip.compress(data)


def write(path, data, mode=0o644):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(data if isinstance(data, bytes) else data.encode())
    os.chmod(path, mode)


def file_list(names, node, term_no):
    rows = ''.join('  <File Name="%s.kex" ServerLoc="" ClientLoc="" />\n' % n for n in names)
    return '<?xml version="1.0" encoding="utf-8"?>\n<UpdateFileList>\n%s  <%s Busi_No="" Term_No="%s" Pos_Cd="" Term_SubNo="" SendMail="" />\n</UpdateFileList>\n' % (rows, node, term_no)


def app(run, bin_dir):
    a = os.path.join(run, 'app')
    os.makedirs(a, exist_ok=True)
    for f in glob.glob(os.path.join(bin_dir, '*.dll')) + glob.glob(os.path.join(bin_dir, 'DorvoZo.exe*')):
        shutil.copy(f, a)
    return a


def online(cdn, run, bin_dir, term_id='1000000001'):
    a = app(run, bin_dir)
    base = os.path.join(cdn, 'BralaRel')
    write(os.path.join(base, 'PATCH/1.0.0.6/DorvoZo.kex'), enc(open(os.path.join(a, 'DorvoZo.exe'), 'rb').read(), 'exe'))
    # automatic (0.0.0.0): a and b changed, c unchanged; for terminal 1000000001/2 (ForceCheckTermID)
    v = os.path.join(base, '0.0.0.0')
    write(os.path.join(v, 'UpdateFileList.xml'), file_list('abc', 'ForceCheckTermID', '1000000001,1000000002'))
    for n in 'abc':
        write(os.path.join(v, n + '.kex'), enc(('%s %s\n' % (n, 'same' if n == 'c' else 'new')).encode(), 'txt'))
    # manual 1.0.0.9: b's header MD5 does not match its content (CheckTermID)
    v = os.path.join(base, '1.0.0.9')
    write(os.path.join(v, 'UpdateFileList.xml'), file_list('ab', 'CheckTermID', '1000000001'))
    write(os.path.join(v, 'a.kex'), enc(b'a 1.0.0.9\n', 'txt'))
    write(os.path.join(v, 'b.kex'), enc(b'b 1.0.0.9\n', 'txt', md5='AAAAAAAAAAAAAAAAAAAAAA=='))
    # manual 1.0.0.8: the last file of the list, d, is not on the CDN
    v = os.path.join(base, '1.0.0.8')
    write(os.path.join(v, 'UpdateFileList.xml'), file_list('ad', 'CheckTermID', '1000000001'))
    write(os.path.join(v, 'a.kex'), enc(b'a 1.0.0.8\n', 'txt'))
    for n in 'abc':
        write(os.path.join(a, n + '.txt'), '%s %s\n' % (n, 'same' if n == 'c' else 'old'))
    write(os.path.join(a, 'Config\\BralaRel.ini'), '[COMMON]\r\nServer_Conn=\r\nPos_Cd=\r\nGrayLog_Server=127.0.0.1\r\n'
          '[SHOP_INFO]\r\nBusi_No=\r\nTerm_Id=%s\r\nShop_Name=TEST\r\n[TCP_INFO]\r\nSock_Port=29000\r\n' % term_id)
    for n in ('BralaRel.exe', 'RallaRel.exe'):
        write(os.path.join(a, n), PLACEHOLDER, 0o755)


def offline(run, bin_dir):
    a = app(run, bin_dir)
    files = a + '\\Files\\'     # <exe dir>\Files\ as Program/FrmMainFIles build it
    write(os.path.join(files, 'x.kex'), enc(b'x offline\n', 'txt'))
    write(os.path.join(files, 'y.kex'), enc(b'y offline\n', 'dat'))
    ini = ''
    for i, s in enumerate(('setupA', 'setupB')):
        ini += '[%d]\r\nSetup_Path=%s/\r\n' % (29000 + i, os.path.abspath(os.path.join(run, s)))
        write(os.path.join(run, s, 'BralaRel.exe'), PLACEHOLDER, 0o755)
    write(os.path.join(run, 'C:\\BralaRel\\Config\\TORLEVEXSecureSetup.ini'), ini)


if __name__ == '__main__':
    {'online': online, 'offline': offline}[sys.argv[1]](*sys.argv[2:])
