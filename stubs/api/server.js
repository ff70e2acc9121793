/*
 * Stand-in for the cloud API, which this machine cannot reach. At the address API_URL names it
 * answers PUT bowlingcenters/{uuid} and POST bowlingcenters/{uuid}/live by printing the JSON body
 * and appending it as one line to the record file (200), or 401 "Unauthorized" when the body's
 * key differs from the key given here; GET bowlingcenters/{uuid}/config answers the log level
 * given here as {"logLevel":"..."}.
 * Usage: node server.js [--port 7080] [--key KEY] [--level Info] [--record /tmp/quatetro-api.jsonl]
 */
const http = require('http');
const fs = require('fs');

const options = { port: 7080, key: 'center-key', level: 'Info', record: '/tmp/quatetro-api.jsonl' };
const args = process.argv.slice(2);
for (let i = 0; i + 1 < args.length; i += 2) options[args[i].replace(/^--/, '')] = args[i + 1];

function answer(res, status, body) {
  res.writeHead(status, { 'Content-Type': 'application/json' });
  res.end(JSON.stringify(body));
}

http.createServer((req, res) => {
  let text = '';
  req.on('data', (chunk) => { text += chunk; });
  req.on('end', () => {
    const path = req.url.split('?')[0].replace(/^\/+/, '').split('/');
    if (path[0] !== 'bowlingcenters' || !path[1]) return answer(res, 404, { error: 'Not found' });
    const uuid = path[1];
    if (req.method === 'GET' && path[2] === 'config') return answer(res, 200, { logLevel: options.level });
    const write = (req.method === 'PUT' && path.length === 2) || (req.method === 'POST' && path[2] === 'live');
    if (!write) return answer(res, 404, { error: 'Not found' });
    let body;
    try { body = JSON.parse(text); } catch (e) { return answer(res, 400, { error: 'Bad JSON: ' + e.message }); }
    if (body.key !== options.key) return answer(res, 401, { error: 'Unauthorized' });
    const line = JSON.stringify({ method: req.method, url: req.url, uuid, body });
    console.log(line);
    fs.appendFileSync(options.record, line + '\n');
    answer(res, 200, { status: 'OK' });
  });
}).listen(Number(options.port), '127.0.0.1', () => console.log('cloud API stand-in listening on 127.0.0.1:' + options.port));
