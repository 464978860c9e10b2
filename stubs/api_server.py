#!/usr/bin/env python3
"""Stand-in for the EvroRia management server, for running the tray program here.

Usage: python3 stubs/api_server.py [path/to/App.config]

Reads ApiUrl, ComputerId and ComputerAuthKey from src/App.config and listens on ApiUrl's port on
127.0.0.1. It serves the calls the tray makes, and prints each call it records as one JSON line:
  POST /requestpermissionjson.ashx?computerid=&authkey=   a request; answers a new request id
  GET  /endlearningmode.ashx?computerid=  (ComputerAuthKey header)   answers OK
  GET  /api/maintenancemode?computerid=  (AuthKey, MaintenanceId headers)   answers OK
A computer id or key other than App.config's gets 401 and nothing is recorded.
"""
import base64, json, os, sys, uuid, xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

CONFIG = sys.argv[1] if len(sys.argv) > 1 else os.path.join(os.path.dirname(__file__), '..', 'src', 'App.config')
SETTINGS = {add.get('key'): add.get('value') for add in ET.parse(CONFIG).getroot().iter('add')}
API_URL = urlsplit(SETTINGS['ApiUrl'])


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        self.handle_call()

    def do_POST(self):
        self.handle_call()

    def handle_call(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0)).decode('utf-8')
        if (self.command, url.path) == ('POST', '/requestpermissionjson.ashx'):
            key, names = query.get('authkey'), ['SendNotification', 'StatusId', 'RequestorReason', 'RequestorEmailAddress']
        elif (self.command, url.path) == ('GET', '/endlearningmode.ashx'):
            key, names = self.headers.get('ComputerAuthKey'), []
        elif (self.command, url.path) == ('GET', '/api/maintenancemode'):
            key, names = self.headers.get('AuthKey'), ['MaintenanceId']
        else:
            return self.answer(404, 'Not found')
        if query.get('computerid') != SETTINGS['ComputerId'] or key != SETTINGS['ComputerAuthKey']:
            return self.answer(401, 'Unauthorized')

        headers = {name: self.headers.get(name) for name in names}
        if 'RequestorReason' in headers:
            headers['RequestorReason'] = base64.b64decode(headers['RequestorReason'] or '').decode('utf-8')
        answer = str(uuid.uuid4()) if url.path == '/requestpermissionjson.ashx' else 'OK'
        print(json.dumps({'path': url.path, 'computerid': query['computerid'], 'headers': headers,
                          'body': json.loads(body) if body else None, 'answer': answer}), flush=True)
        self.answer(200, answer)

    def answer(self, status, text):
        data = text.encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', 'text/plain')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


if __name__ == '__main__':
    print('listening on 127.0.0.1:%d' % API_URL.port, flush=True)
    ThreadingHTTPServer(('127.0.0.1', API_URL.port), Handler).serve_forever()
