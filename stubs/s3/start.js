/*
 * S3 stand-in for this machine: starts the s3rver package on 127.0.0.1 with the two buckets the
 * code names, and lets it accept the access key pair the code signs with (Globals.ACCESS_KEY and
 * SECRET_KEY), since s3rver knows only its own by default.
 * The AWS SDK uploads files in aws-chunked encoding, which s3rver stores as sent, so the chunk
 * framing is taken off such bodies before s3rver reads them. The code names buckets such as
 * "logs.example/<uuid>" (bucket plus folder), which the SDK sends as one path segment with %2F,
 * so that segment is split back into bucket and key prefix.
 * Usage: node start.js [dataDir] [port]
 */
const { Transform } = require('stream');
const S3rver = require('s3rver');
const { DUMMY_ACCOUNT } = require('s3rver/lib/models/account');

DUMMY_ACCOUNT.createKeyPair('YOUR_AWS_ACCESS_KEY', 'YOUR_AWS_SECRET_KEY');

/** Passes on the data of "<hex size>;chunk-signature=...\r\n<data>\r\n" chunks. */
function unchunk() {
  let buffer = Buffer.alloc(0);
  return new Transform({
    transform(data, encoding, done) {
      buffer = Buffer.concat([buffer, data]);
      for (;;) {
        const lineEnd = buffer.indexOf('\r\n');
        if (lineEnd < 0) break;
        const size = parseInt(buffer.slice(0, lineEnd).toString().split(';')[0], 16);
        if (buffer.length < lineEnd + 2 + size + 2) break;
        this.push(buffer.slice(lineEnd + 2, lineEnd + 2 + size));
        buffer = buffer.slice(lineEnd + 2 + size + 2);
      }
      done();
    },
  });
}

const server = new S3rver({
  directory: process.argv[2] || '/tmp/quatetro-s3',
  address: '127.0.0.1',
  port: Number(process.argv[3] || 7090),
  allowMismatchedSignatures: true,
  configureBuckets: [{ name: 'update.vendor.example' }, { name: 'logs.example' }],
});
server.middleware.unshift((ctx, next) => {
  ctx.path = ctx.path.replace(/^\/[^/]*/, segment => segment.replace(/%2F/gi, '/'));
  if (ctx.get('x-amz-content-sha256') === 'STREAMING-AWS4-HMAC-SHA256-PAYLOAD') {
    ctx.req.headers['content-length'] = ctx.get('x-amz-decoded-content-length');
    ctx.req = ctx.req.pipe(unchunk());
  }
  return next();
});
server.run().then(() => console.log('S3 stand-in listening on 127.0.0.1:' + (process.argv[3] || 7090)));
