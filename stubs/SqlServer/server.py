# Stand-in for SQL Server: speaks the TDS that the test app's SqlClient sends and runs each batch on MariaDB.
import re, socketserver, struct, subprocess

COLLATION = b'\x09\x04\xd0\x00\x34'

def text(value, size='<H'):
	return struct.pack(size, len(value)) + value.encode('utf-16-le')

def done(status=0, count=0):
	return struct.pack('<BHHQ', 0xFD, status, 0, count)

def run(database, sql):
	sql = re.sub(r"EXEC\('(.*)'\)", lambda m: m.group(1).replace("''", "'"), sql, flags=re.S)
	sql = re.sub(r'\[dbo\]\.|\bdbo\.', '', sql)
	sql = re.sub(r'CREATE TRIGGER (\S+) ON (\S+) FOR (\w+) AS', r'CREATE TRIGGER \1 AFTER \3 ON \2 FOR EACH ROW', sql)
	sql = sql.replace('sys.objects', "(SELECT TRIGGER_NAME AS name, 'TR' AS type FROM information_schema.TRIGGERS WHERE TRIGGER_SCHEMA = DATABASE()) AS o")
	out = subprocess.run(['mariadb', '-N', '-B', '-D', database], input="SET sql_mode='MSSQL';\n" + sql, capture_output=True, text=True)
	if out.returncode:
		message = out.stderr.strip().splitlines()[-1]
		error = struct.pack('<IBB', int(re.search(r'\d+', message + '0').group()), 1, 16) + text(message) + struct.pack('<HI', 0, 1)
		return struct.pack('<BH', 0xAA, len(error)) + error + done(2)
	rows = [line.split('\t') for line in out.stdout.splitlines()]
	if not rows:
		return done()
	data = struct.pack('<BH', 0x81, len(rows[0])) + (b'\0\0\0\0\1\0\xe7\x40\x1f' + COLLATION + b'\0') * len(rows[0])
	for row in rows:
		data += b'\xd1' + b''.join(b'\xff\xff' if value == 'NULL' else struct.pack('<H', 2 * len(value)) + value.encode('utf-16-le') for value in row)
	return data + done(0x10, len(rows))

def serve(sock, address, server):
	stream, database = sock.makefile('rb'), ''
	while True:
		data, status = b'', 0
		while not status & 1:
			header = stream.read(8)
			if len(header) < 8:
				return
			kind, status, length = struct.unpack('>BBH', header[:4])
			data += stream.read(length - 8)
		if kind == 0x12:
			answer = bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 255, 15, 0, 0, 0, 0, 0, 2])
		elif kind == 0x10:
			offset, length = struct.unpack_from('<HH', data, 68)
			database = data[offset:offset + 2 * length].decode('utf-16-le')
			acknowledgement = b'\x01\x74\x00\x00\x04' + text('SQL Server', '<B') + b'\x0f\0\0\0'
			answer = b'\xe3\x08\x00\x07\x05' + COLLATION + b'\0' + struct.pack('<BH', 0xAD, len(acknowledgement)) + acknowledgement + done()
		elif kind == 1:
			answer = run(database, data[struct.unpack_from('<I', data)[0]:].decode('utf-16-le'))
		elif kind == 3:
			position, values = struct.unpack_from('<I', data)[0] + 6, []
			while position < len(data):
				name = data[position + 1:position + 1 + 2 * data[position]].decode('utf-16-le')
				position += 2 + 2 * data[position]
				encoding = 'utf-16-le' if data[position] == 0xE7 else 'cp1252'
				length = struct.unpack_from('<H', data, position + 8)[0]
				values.append((name, data[position + 10:position + 10 + length].decode(encoding)))
				position += 10 + length
			answer = run(database, ''.join("SET %s='%s';\n" % (name, value.replace("'", "''")) for name, value in values[2:]) + values[0][1])
		else:
			continue
		for start in range(0, len(answer), 4088):
			part = answer[start:start + 4088]
			sock.sendall(struct.pack('>BBHI', 4, start + 4088 >= len(answer), len(part) + 8, 0) + part)

socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('127.0.0.1', 1433), serve).serve_forever()
