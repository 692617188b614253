#!/usr/bin/env bash
# Starts the stand-in server (sign-in, Graph and key server on https://localhost), then runs the
# given command -- the stand-in phone when none is given -- with SSL_CERT_FILE, PATH (the browser
# stand-in) and the app's settings pointing at it, and stops the server when the command ends.
#   SIGNIN_USER: the user who signs in at the browser (alice@contoso.com unless set)
#   SERVER_DIRECTORY, SERVER_KEYS: the directory and the key server's enrollment packages
#   (stubs/Server/sample unless set); the server reads a copy of the keys, named by KMS_KEYS.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
work=$(mktemp -d)
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
export KMS_KEYS="$work/keys.json"
cp "${SERVER_KEYS:-$root/stubs/Server/sample/keys.json}" "$KMS_KEYS"

dotnet build "$root/stubs/Server" -nologo -v q >/dev/null
dotnet "$root/stubs/Server/bin/Debug/net10.0/Server.dll" "$port" "$work/localhost.pem" \
    "${SERVER_DIRECTORY:-$root/stubs/Server/sample/directory.json}" "$KMS_KEYS" &
server=$!
trap 'kill $server 2>/dev/null || true; rm -rf "$work"' EXIT
for _ in $(seq 150); do
    if [ -s "$work/localhost.pem" ] && curl -s -o /dev/null --cacert "$work/localhost.pem" "https://localhost:$port/"; then break; fi
    sleep 0.2
done

cat /etc/ssl/certs/ca-certificates.crt "$work/localhost.pem" > "$work/trusted.pem"
export SSL_CERT_FILE="$work/trusted.pem"
export PATH="$root/stubs/browser:$PATH"
export SIGNIN_USER="${SIGNIN_USER:-alice@contoso.com}"
export KMS_URL="https://localhost:$port"
export BEAM_AzureAD__Authority="https://localhost:$port/organizations"
export BEAM_AzureAD__ClientId="4b8e7a52-3c1d-4f6e-9a2b-7d5c8e1f0a36"
export BEAM_AzureAD__InstanceDiscovery=false
export BEAM_Graph__EndPoint="https://localhost:$port/v1.0"

if [ $# -eq 0 ]; then
    set -- dotnet run --project "$root/stubs/PhoneHost"
fi
"$@"
