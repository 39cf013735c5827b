#!/usr/bin/python3
"""Stand-in for the print vendor's order web service and its FTP servers.

The vendor's servers can't be had, so this small replacement answers the program on this
machine:
- the web service (setting Global.WebService.URL = http://127.0.0.1:8080/ws): every action
  the client sends, computed from the state kept in the state folder;
- FTP on port 21: the per-upload accounts that create_upload hands out, and the remote
  account for backgrounds and ornaments (Preferences.Locations.RemoteBackgrounds and
  RemoteOrnaments; a hosts entry points ftp.photobooks.example at 127.0.0.1).
Payment is a billing service and is not rebuilt: a new upload stays WaitingForCash until a
test calls action=test_mark_paid. Test helpers: test_mark_paid, test_create_code.
State folder: state.json (users with salted password hashes, coupon codes, uploads),
products.xml (seeded from the program's src/Resources/Bin/Products.xml), manifest.xml (no
newer version by default) with the files under updates/ as its parts (served at /updates/),
outbox/ (reset passwords), ftp/ (upload homes, remote Outgoing/ tree with blank images).

Standard library and python3-pyftpdlib only; run with Debian's /usr/bin/python3 as root:
  /usr/bin/python3 stubs/server/server.py --state /tmp/fenrinix-state &
The pid file <state>/server.pid appears once both ports listen; stop with
  kill $(cat /tmp/fenrinix-state/server.pid)
"""

import argparse
import glob
import hashlib
import hmac
import json
import logging
import os
import re
import secrets
import shutil
import signal
import struct
import sys
import tarfile
import threading
import zlib
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
REPO = os.path.dirname(os.path.dirname(HERE))
WS_PATH = '/ws'
# The client hashes its passwords with this prefix, needed to set a reset one: read at start from
# WebCredential.Salt in the client's own source.
with open(os.path.join(REPO, 'src', 'Core', 'Net', 'WebCredential.cs'), encoding='utf-8') as f:
    CLIENT_SALT = re.search(r'string Salt = "([^"]*)"', f.read()).group(1)
REMOTE_USER, REMOTE_PASS = '<ftp-user>', '<ftp-password>'
USER_FIELDS = ('firstname', 'lastname', 'phoneArea', 'phone', 'email', 'country', 'county',
               'city', 'street', 'building', 'apartment', 'zipcode', 'comments', 'subscribe')
ADDRESS_FIELDS = ('firstname', 'lastname', 'country', 'county', 'city', 'street', 'building',
                  'apartment', 'zipcode', 'comments')
# Field checks in the order the server reports them (error id = field name).
CHECKS = (
    ('firstname', r'[^\W\d_]+([ -][^\W\d_]+)*', 64),
    ('lastname', r'[^\W\d_]+([ -][^\W\d_]+)*', 64),
    ('email', r'[-_a-zA-Z0-9][-_.a-zA-Z0-9]*@[-_a-zA-Z0-9]+(\.[-_a-zA-Z0-9]+)*\.[a-zA-Z]{2,}', 255),
    ('phone', r'[0-9+ -]*', 20),
    ('country', r'[a-zA-Z]{2}', 2),
    ('city', r'.{2,}', 50),
    ('street', r'.+', 100),
    ('zipcode', r'[0-9A-Za-z -]+', 16),
)


class Error(Exception):
    """Answered as <error id="..."/>."""


class State:
    """Users, coupon codes and uploads in <state>/state.json; products, manifest, update files
    and the FTP trees beside it."""

    def __init__(self, folder, ftp_host, authorizer):
        self.folder, self.ftp_host, self.authorizer = folder, ftp_host, authorizer
        self.lock = threading.RLock()
        self.file = os.path.join(folder, 'state.json')
        for sub in ('updates', 'outbox', 'ftp/uploads', 'ftp/remote/Outgoing/Backgrounds',
                    'ftp/remote/Outgoing/Ornaments'):
            os.makedirs(os.path.join(folder, sub), exist_ok=True)
        self.data = {'users': {}, 'codes': {}, 'uploads': {}, 'next': 1}
        if os.path.exists(self.file):
            with open(self.file) as f:
                self.data = json.load(f)
        products = os.path.join(folder, 'products.xml')
        if not os.path.exists(products):
            # Seeded from the product list the program ships.
            shutil.copy(glob.glob(os.path.join(REPO, 'src', 'Resources', '**', 'Products.xml'), recursive=True)[0], products)
        manifest = os.path.join(folder, 'manifest.xml')
        if not os.path.exists(manifest):
            with open(manifest, 'w') as f:
                f.write('<manifest major="0" minor="0"/>\n')
        remote = os.path.join(folder, 'ftp', 'remote')
        # One folder, a filter of the browsers, each: backgrounds are read as .jpg, .bmp or .tif.
        for name, blank in (('Backgrounds/Paper/Cream_Light.bmp', blank_bmp), ('Ornaments/Frames/Blank.png', blank_png)):
            path = os.path.join(remote, 'Outgoing', name)
            if not os.path.exists(path):
                os.makedirs(os.path.dirname(path), exist_ok=True)
                with open(path, 'wb') as f:
                    f.write(blank(64, 64))
        authorizer.add_user(REMOTE_USER, REMOTE_PASS, remote, perm='elr')
        for upload in self.data['uploads'].values():
            if upload['state'] == 'WaitingForFile':
                self.open_ftp(upload)

    def save(self):
        with open(self.file + '.tmp', 'w') as f:
            json.dump(self.data, f, indent=1)
        os.replace(self.file + '.tmp', self.file)

    def home(self, upload):
        return os.path.join(self.folder, 'ftp', 'uploads', upload['id'])

    def open_ftp(self, upload):
        os.makedirs(os.path.join(self.home(upload), 'in'), exist_ok=True)
        if not self.authorizer.has_user(upload['ftpUser']):
            self.authorizer.add_user(upload['ftpUser'], upload['ftpPass'], self.home(upload), perm='elwf')

    def products(self, country):
        tree = ET.parse(os.path.join(self.folder, 'products.xml'))
        root = tree.getroot()
        for place in root.findall('place'):
            if country and place.get('country', country).lower() != country.lower():
                root.remove(place)
        # UTC ticks (.NET) of the file's last change.
        mtime = os.path.getmtime(os.path.join(self.folder, 'products.xml'))
        root.set('timestamp', str(int(mtime * 10 ** 7) + 621355968000000000))
        return root

    def manifest(self, base):
        root = ET.parse(os.path.join(self.folder, 'manifest.xml')).getroot()
        updates = os.path.join(self.folder, 'updates')
        for path in sorted(glob.glob(os.path.join(updates, '**', '*'), recursive=True)):
            if os.path.isfile(path):
                rel = os.path.relpath(path, updates).replace(os.sep, '/')
                with open(path, 'rb') as f:
                    checksum = hashlib.md5(f.read()).hexdigest()
                ET.SubElement(root, 'part', local=rel, remote=base + '/updates/' + rel,
                              length=str(os.path.getsize(path)),
                              timestamp=str(int(os.path.getmtime(path))), checksum=checksum)
        root.set('parts', str(len(root.findall('part'))))
        return root

    # -- users

    def auth(self, p):
        user = self.data['users'].get(p.get('username', ''))
        if user is None or not check_password(user, p.get('password', '')):
            raise Error('auth')
        return user

    def write_user(self, p, user, create):
        if create and (not re.fullmatch(r'[a-z0-9]{3,16}', p.get('username', ''))
                       or p['username'] in self.data['users']):
            raise Error('username')
        password = p.get('password', '') if create else (p.get('npwd') or None)
        if password is not None and not re.fullmatch(r'[0-9a-f]{40}', password):
            raise Error('password')
        for field, pattern, length in CHECKS:
            value = p.get(field, '').strip()
            if len(value) > length or not re.fullmatch(pattern, value):
                raise Error(field)
        for field in USER_FIELDS:
            user[field] = p.get(field, '').strip()
        if password:
            set_password(user, password)
        if create:
            self.data['users'][p['username']] = user
        self.save()

    def reset_password(self, p):
        user = self.data['users'].get(p.get('username', ''))
        if user is None or user['email'].lower() != p.get('email', '').strip().lower():
            raise Error('auth')
        password = secrets.token_hex(4)
        set_password(user, hashlib.sha1((CLIENT_SALT + password).encode('utf-8')).hexdigest())
        self.save()
        # No mail is sent from here: the message goes to the outbox folder.
        with open(os.path.join(self.folder, 'outbox', p['username'] + '.txt'), 'w') as f:
            f.write('To: %s\nYour new password: %s\n' % (user['email'], password))

    # -- codes and uploads

    def code(self, name):
        code = self.data['codes'].get((name or '').strip().upper())
        if code is None:
            raise Error('code')
        return code

    def create_upload(self, p):
        uploads = self.data['uploads']
        if not re.fullmatch(r'[a-y]{20}', p.get('id', '')) or p['id'] in uploads:
            raise Error('id')
        if not p.get('filesize', '').isdigit():
            raise Error('filesize')
        products = {e.get('id') for e in self.products(None).findall('product')}
        items = p.get('data', '').split('@')
        try:
            for qty, entries in zip(items[0::2], items[1::2]):
                entries = entries.split('_')
                if int(qty) < 1 or len(entries) % 2 or not set(entries[1::2]) <= products:
                    raise ValueError
                [int(n) for n in entries[0::2]]
        except ValueError:
            raise Error('data')
        if len(items) % 2:
            raise Error('data')
        if p.get('code'):
            code = self.code(p['code'])
            if code['uses'] == 0:
                raise Error('code')
            code['uses'] -= 1
        upload = {'id': p['id'], 'number': self.data['next'], 'user': p['username'],
                  'state': 'WaitingForCash', 'filesize': int(p['filesize']), 'data': p['data'],
                  'hint': p.get('hint', ''), 'code': p.get('code', ''),
                  'delivery': {k: p[k] for k in ADDRESS_FIELDS if k in p}}
        self.data['next'] += 1
        uploads[p['id']] = upload
        self.save()
        return upload

    def upload(self, p, user=None):
        upload = self.data['uploads'].get(p.get('id', ''))
        if upload is None or (user is not None and upload['user'] != p['username']):
            raise Error('id')
        return upload

    def mark_paid(self, upload):
        if upload['state'] == 'WaitingForCash':
            upload.update(state='WaitingForFile', ftpUser='u%d' % upload['number'],
                          ftpPass=secrets.token_hex(8))
            self.open_ftp(upload)
            self.save()

    def finish(self, upload):
        """The client tells the upload is done: the file at ftpPath2 must be the package it
        registered (size = filesize; a tar.gz of .ord parts, none for gift cards alone)."""
        if upload['state'] == 'Completed':
            return
        if upload['state'] != 'WaitingForFile':
            raise Error('id')
        path = os.path.join(self.home(upload), 'in', upload['id'] + '.orz')
        if not os.path.isfile(path) or os.path.getsize(path) != upload['filesize']:
            raise Error('filesize')
        try:
            with tarfile.open(path, 'r:gz') as tar:
                if not all(n.endswith('.ord') for n in tar.getnames()):
                    raise tarfile.TarError
        except (tarfile.TarError, OSError, EOFError):
            raise Error('data')
        upload['state'] = 'Completed'
        if self.authorizer.has_user(upload['ftpUser']):
            self.authorizer.remove_user(upload['ftpUser'])
        self.save()

    def upload_element(self, upload, base):
        e = ET.Element('upload', id=str(upload['number']), state=upload['state'])
        if upload['state'] == 'WaitingForFile':
            e.attrib.update(ftpHost=self.ftp_host, ftpUser=upload['ftpUser'], ftpPass=upload['ftpPass'],
                            ftpPath1='in/%s.part' % upload['id'], ftpPath2='in/%s.orz' % upload['id'])
        elif upload['state'] == 'WaitingForCash':
            ET.SubElement(e, 'channel', url=base + '/pay/' + upload['id'], name='Pay', image='Basket.Medium')
        return e


def set_password(user, sha1hex):
    user['salt'] = secrets.token_hex(8)
    user['hash'] = hashlib.sha256((user['salt'] + sha1hex).encode()).hexdigest()


def check_password(user, sha1hex):
    return hmac.compare_digest(user['hash'], hashlib.sha256((user['salt'] + sha1hex).encode()).hexdigest())


def blank_bmp(width, height):
    row = b'\xff' * (width * 3) + b'\0' * (-width * 3 % 4)
    return (b'BM' + struct.pack('<IHHI', 54 + len(row) * height, 0, 0, 54)
            + struct.pack('<IiiHHIIiiII', 40, width, height, 1, 24, 0, len(row) * height, 2835, 2835, 0, 0) + row * height)


def blank_png(width, height):
    def chunk(kind, data):
        return struct.pack('>I', len(data)) + kind + data + struct.pack('>I', zlib.crc32(kind + data))
    rows = b''.join(b'\x00' + b'\xff' * (width * 3) for _ in range(height))
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', width, height, 8, 2, 0, 0, 0))
            + chunk(b'IDAT', zlib.compress(rows)) + chunk(b'IEND', b''))


def answer(state, action, p, base):
    """One web-service action; returns the answer element."""
    none = ET.Element('error', id='none')
    with state.lock:
        if action == 'select_products':
            return state.products(p.get('country'))
        if action == 'select_manifest':
            return state.manifest(base)
        if action == 'create_user':
            state.write_user(p, {}, True)
            return none
        if action == 'reset_password':
            state.reset_password(p)
            return none
        if action == 'test_create_code':
            state.data['codes'][p['code'].upper()] = {'amount': int(p['amount']), 'currency': p['currency'],
                                                      'uses': int(p.get('uses', -1))}
            state.save()
            return none
        if action == 'test_mark_paid':
            upload = state.upload(p)
            state.mark_paid(upload)
            return state.upload_element(upload, base)
        if action not in ('select_user', 'update_user', 'select_code', 'create_upload', 'select_upload', 'delete_upload'):
            raise Error('action')
        user = state.auth(p)
        if action == 'select_user':
            return ET.Element('user', {k: user[k] for k in USER_FIELDS})
        if action == 'update_user':
            state.write_user(p, user, False)
            return none
        if action == 'select_code':
            code = state.code(p.get('code'))
            return ET.Element('code', id=p['code'].strip().upper(), amount=str(code['amount']),
                              currency=code['currency'], status='1' if code['uses'] != 0 else '0')
        if action == 'create_upload':
            return state.upload_element(state.create_upload(p), base)
        if action == 'select_upload':
            return state.upload_element(state.upload(p, user), base)
        state.finish(state.upload(p, user))
        return none


class WebHandler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'
    state = None

    def do_GET(self):
        self.serve()

    def do_POST(self):
        self.serve()

    def serve(self):
        url = urlsplit(self.path)
        length = int(self.headers.get('Content-Length') or 0)
        body = self.rfile.read(length).decode('utf-8') if length else ''
        base = 'http://' + (self.headers.get('Host') or '%s:%d' % self.server.server_address)
        if url.path == WS_PATH:
            p = dict(parse_qsl(url.query, keep_blank_values=True))
            p.update(parse_qsl(body, keep_blank_values=True))
            try:
                element = answer(self.state, p.get('action'), p, base)
            except Error as e:
                element = ET.Element('error', id=str(e))
            except (KeyError, ValueError):
                element = ET.Element('error', id='parameters')
            root = ET.Element('r')
            root.append(element)
            self.reply(200, 'text/xml; charset=utf-8', ET.tostring(root, encoding='utf-8'))
        elif url.path.startswith('/updates/') and '..' not in url.path:
            path = os.path.join(self.state.folder, url.path.lstrip('/'))
            if os.path.isfile(path):
                with open(path, 'rb') as f:
                    self.reply(200, 'application/octet-stream', f.read())
            else:
                self.reply(404, 'text/plain', b'not found\n')
        elif url.path.startswith('/pay/'):
            # Billing is not rebuilt: this page only tells the upload's state.
            upload = self.state.data['uploads'].get(url.path[5:])
            text = 'Payment is not available here. State: %s\n' % (upload['state'] if upload else 'unknown')
            self.reply(200, 'text/plain; charset=utf-8', text.encode('utf-8'))
        else:
            self.reply(404, 'text/plain', b'not found\n')

    def reply(self, status, kind, data):
        self.send_response(status)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


class FtpHandler(FTPHandler):
    banner = 'Fenrinix stand-in FTP server ready.'

    def ftp_NLST(self, path):
        # The client lists with "NLST *", answered as a shell's "ls *": a folder by its files
        # ("Frames/Blank.png"), the form the resource browsers read.
        if os.path.basename(path) != '*':
            return FTPHandler.ftp_NLST(self, path)
        path, names = os.path.dirname(path), []
        for name in sorted(os.listdir(path)):
            sub = os.path.join(path, name)
            names += [name + '/' + n for n in sorted(os.listdir(sub))] if os.path.isdir(sub) else [name]
        self.push_dtp_data(''.join(n + '\r\n' for n in names).encode(), cmd='NLST')
        return path


def main():
    parser = argparse.ArgumentParser(description=__doc__.split('\n')[0])
    parser.add_argument('--state', default=os.environ.get('FENRINIX_STATE', '/tmp/fenrinix-state'))
    parser.add_argument('--host', default='127.0.0.1')
    parser.add_argument('--http-port', type=int, default=8080)
    parser.add_argument('--ftp-port', type=int, default=21)
    args = parser.parse_args()

    os.makedirs(args.state, exist_ok=True)
    logging.basicConfig(level=logging.INFO)
    FtpHandler.authorizer = DummyAuthorizer()
    WebHandler.state = State(args.state, args.host, FtpHandler.authorizer)
    ftp = FTPServer((args.host, args.ftp_port), FtpHandler)
    http = ThreadingHTTPServer((args.host, args.http_port), WebHandler)
    threading.Thread(target=ftp.serve_forever, kwargs={'handle_exit': False}, daemon=True).start()

    pid_file = os.path.join(args.state, 'server.pid')
    with open(pid_file, 'w') as f:
        f.write('%d\n' % os.getpid())
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    try:
        http.serve_forever()
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(pid_file)


if __name__ == '__main__':
    main()
