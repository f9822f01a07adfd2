#!/usr/bin/env bash
# Makes this machine reach the update server stand-in: a certificate for updates-api.example and
# downloads.example, trusted by the system and by Mono, and both names mapped to 127.0.0.1.
# Run as root. The certificate and key go to /etc/pritano-updates.
set -euo pipefail
dir=/etc/pritano-updates
if [ ! -f "$dir/cert.pem" ]; then
  mkdir -p "$dir"
  openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=updates-api.example" \
    -addext "subjectAltName=DNS:updates-api.example,DNS:downloads.example" \
    -keyout "$dir/key.pem" -out "$dir/cert.pem" 2> /dev/null
  cp "$dir/cert.pem" /usr/local/share/ca-certificates/pritano-updates.crt
  update-ca-certificates > /dev/null
  cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
fi
grep -q "updates-api.example" /etc/hosts || echo "127.0.0.1 updates-api.example downloads.example" >> /etc/hosts
