#!/usr/bin/env python3
"""Stand-in for the application-control service: tells the tray that an item was blocked.

Usage: python3 stubs/send_block.py PATH [execute|elevate|storage]

Builds the action JSON (EvroRiaAction) that fmMain.ReadQueue and fmRequestPermission read and
writes it as one line to the tray's named pipe, UserDomainName\\UserName. Under Mono that pipe
is the Unix socket CoreFxPipe_<UserDomainName>\\<UserName> in the temp folder.
"""
import datetime, getpass, hashlib, json, os, socket, sys, tempfile


def sha256_of(path):
    try:
        with open(path, 'rb') as f:
            return hashlib.sha256(f.read()).hexdigest()
    except OSError:
        return ''


def main():
    if len(sys.argv) < 2:
        sys.exit(__doc__)
    path = sys.argv[1]
    action_type = sys.argv[2] if len(sys.argv) > 2 else 'execute'
    domain, user = socket.gethostname().split('.')[0], getpass.getuser()
    action = {
        'fullpath': path,
        'hash': sha256_of(path),
        'actionType': action_type,
        'username': domain + '\\' + user,
        'processName': os.path.basename(path),
        'datetime': datetime.datetime.now().isoformat(timespec='seconds'),
        'requestDetails': {'Message': '', 'AdminIsPresent': True, 'RequestPermission': True,
                           'IngoreNotifications': True, 'UploadFile': 1},
    }
    pipe = os.path.join(tempfile.gettempdir(), 'CoreFxPipe_%s\\%s' % (domain, user))
    with socket.socket(socket.AF_UNIX, socket.SOCK_STREAM) as s:
        s.connect(pipe)
        s.sendall((json.dumps(action) + '\n').encode())
    print('sent', action['actionType'], path)


if __name__ == '__main__':
    main()
