/*
 * Stand-in for the scoring system's TCP server, which this machine lacks. It listens on
 * 127.0.0.1 at the service's PortNumber, prints the login package each connecting client sends,
 * then sends it the SNSPackage XML files named on the command line, one at a time, each starting
 * with the XML declaration and ending with </SNSPackage>. With --close it closes the connection
 * after the last file, so the service reconnects and logs in again (files are sent once only).
 * Usage: node server.js [--port 7010] [--close] file.xml...
 */
const net = require('net');
const fs = require('fs');

const args = process.argv.slice(2);
let port = 7010;
let close = false;
const files = [];
for (let i = 0; i < args.length; i++) {
  if (args[i] === '--port') port = Number(args[++i]);
  else if (args[i] === '--close') close = true;
  else files.push(args[i]);
}

const DECLARATION = '<?xml version="1.0" encoding="utf-8"?>';
const packages = files.map((file) => {
  let text = fs.readFileSync(file, 'utf8').trim();
  if (!text.startsWith('<?xml')) text = DECLARATION + '\n' + text;
  return text;
});
let sent = false;

net.createServer((socket) => {
  console.log('client connected from ' + socket.remoteAddress + ':' + socket.remotePort);
  let received = '';
  let loggedIn = false;
  socket.on('data', (chunk) => {
    received += chunk.toString('utf8');
    if (loggedIn || !received.includes('</SNSPackage>')) return;
    loggedIn = true;
    console.log('login package received:\n' + received);
    if (sent) return;
    sent = true;
    const sendNext = (i) => {
      if (i >= packages.length) {
        if (close) setTimeout(() => { console.log('closing connection'); socket.end(); }, 1000);
        return;
      }
      console.log('sending ' + files[i]);
      socket.write(packages[i]);
      setTimeout(() => sendNext(i + 1), 700);
    };
    setTimeout(() => sendNext(0), 300);
  });
  socket.on('error', (e) => console.log('socket error: ' + e.message));
  socket.on('close', () => console.log('client disconnected'));
}).listen(port, '127.0.0.1', () => console.log('scoring stand-in listening on 127.0.0.1:' + port));
