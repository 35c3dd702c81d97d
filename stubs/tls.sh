#!/usr/bin/env bash
# Puts a host name of this project's servers on this machine: maps HOST to IP (a loopback address)
# in /etc/hosts and terminates TLS for it on IP:443 with a throwaway certificate, handing the plain
# HTTP on to 127.0.0.1:PORT. The certificate's own authority is made trusted by Mono (cert-sync).
# Usage (as root): stubs/tls.sh HOST IP PORT        e.g. tokenizer-staging.paygateway.example 127.0.0.1 8744
set -euo pipefail
host=$1 ip=$2 port=$3
command -v socat >/dev/null || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq socat >/dev/null; }
dir=/var/tmp/project-tls/$host
mkdir -p "$dir"
if [ ! -f "$dir/server.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=$host test authority" \
    -keyout "$dir/ca.key" -out "$dir/ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=$host" -keyout "$dir/server.key" -out "$dir/server.csr" 2>/dev/null
  printf 'subjectAltName=DNS:%s\nbasicConstraints=CA:FALSE\n' "$host" > "$dir/ext"
  openssl x509 -req -in "$dir/server.csr" -CA "$dir/ca.crt" -CAkey "$dir/ca.key" -CAcreateserial -days 30 \
    -extfile "$dir/ext" -out "$dir/server.crt" 2>/dev/null
  cat "$dir/server.crt" "$dir/server.key" > "$dir/server.pem"
  cert-sync --quiet "$dir/ca.crt"
fi
grep -q "^$ip $host\$" /etc/hosts || echo "$ip $host" >> /etc/hosts
pkill -f "socat .*OPENSSL-LISTEN:443,bind=$ip," 2>/dev/null || true
nohup socat "OPENSSL-LISTEN:443,bind=$ip,reuseaddr,fork,cert=$dir/server.pem,verify=0" "TCP:127.0.0.1:$port" >/dev/null 2>&1 &
for i in $(seq 50); do (exec 3<>"/dev/tcp/$ip/443") 2>/dev/null && break; sleep 0.1; done
echo "https://$host/ -> http://127.0.0.1:$port/"
