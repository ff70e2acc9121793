/*
 * S3 stand-in for this machine: starts the s3rver package on 127.0.0.1 with the two buckets the
 * code names, and lets it accept the access key pair the code signs with (Globals.ACCESS_KEY and
 * SECRET_KEY, or S3_ACCESS_KEY / S3_SECRET_KEY), since s3rver knows only its own by default.
 * Usage: node start.js [dataDir] [port]
 */
const S3rver = require('s3rver');
const { DUMMY_ACCOUNT } = require('s3rver/lib/models/account');

DUMMY_ACCOUNT.createKeyPair(process.env.S3_ACCESS_KEY || 'YOUR_AWS_ACCESS_KEY',
  process.env.S3_SECRET_KEY || 'YOUR_AWS_SECRET_KEY');

new S3rver({
  directory: process.argv[2] || '/tmp/quatetro-s3',
  address: '127.0.0.1',
  port: Number(process.argv[3] || 7090),
  allowMismatchedSignatures: true,
  configureBuckets: [{ name: 'update.vendor.example' }, { name: 'logs.example' }],
}).run().then(() => console.log('S3 stand-in listening on 127.0.0.1:' + (process.argv[3] || 7090)));
