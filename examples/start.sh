#!/usr/bin/env bash
# Starts the Business Central stand-in (stubs/BusinessCentral) with its data file on a free port,
# points the user config at it, and runs the example host twice, as two Outlook sessions: the
# first files a mail just before it closes, the second uploads it.
set -e
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build examples/OutlookHost/OutlookHost.csproj -v q -nologo
dotnet build stubs/BusinessCentral/BusinessCentral.csproj -v q -nologo

PORT=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1]); s.close()')
mono stubs/BusinessCentral/bin/Debug/net48/BusinessCentral.exe "$PORT" stubs/BusinessCentral/data.json &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
for i in $(seq 50); do
    curl -s -o /dev/null "http://127.0.0.1:$PORT/" && break
    sleep 0.2
done

# The user config, as an administrator sets it up: the stand-in's tenant, client, environment,
# company and account (those of stubs/BusinessCentral/data.json).
CONFIG_DIR="${XDG_CONFIG_HOME:-$HOME/.config}/Cyvanor/PriteniaOutlookAddIn"
mkdir -p "$CONFIG_DIR"
cat > "$CONFIG_DIR/UserConfig.json" <<JSON
{
  "BaseUrl": "http://127.0.0.1:$PORT",
  "Authority": "http://127.0.0.1:$PORT",
  "TenantID": "5f0c3a2e-8d41-4c7b-9a36-2b1e7d9c4f10",
  "BCEnvironment": "Production",
  "ClientID": "8b7e2d14-3c5a-4f69-b0d2-6a1f9e3c7b55",
  "CompanyID": "3f2504e0-4f89-11d3-9a0c-0305e82c3301",
  "CompanyName": "CRONUS Advokater",
  "UserEmail": "jd@cronus-advokater.example",
  "BCUsername": "JD",
  "AutoLogin": "true"
}
JSON
rm -f "$CONFIG_DIR/credential.properties"

for session in 1 2; do
    echo "=== Outlook session $session"
    mono examples/OutlookHost/bin/Debug/net48/OutlookHost.exe
done
