#!/usr/bin/env bash
# Starts the program against the stand-in server on this machine.
# Usage: ./start.sh [--home DIR] [--data DIR] [--] [program arguments...]
#   --home  home folder the program runs in (default: a fresh temporary one)
#   --data  stand-in server's data folder (default: HOME/stand-in-server)
# Standard input is the user at the screen (windows, click <button>, close [<window>]; see README).
set -euo pipefail
cd "$(dirname "$0")"

HOME_DIR="" DATA=""
while [ $# -gt 0 ]; do
    case "$1" in
        --home) HOME_DIR=$2; shift 2 ;;
        --data) DATA=$2; shift 2 ;;
        --) shift; break ;;
        *) break ;;
    esac
done
[ -n "$HOME_DIR" ] && [ -e "$HOME_DIR" ] || NEW_HOME=1
HOME_DIR=$(realpath -m "${HOME_DIR:-$(mktemp -d)}")
# A new home gets a Mac user's standard folders (the first-run window offers Pictures and Movies to back up).
[ -z "${NEW_HOME:-}" ] || mkdir -p "$HOME_DIR"/{Desktop,Documents,Downloads,Movies,Music,Pictures}
DATA=$(realpath -m "${DATA:-$HOME_DIR/stand-in-server}")
APP=001_AmazonCloudDrive/src/bin/Debug/net10.0/SolraBex.dll
SERVER=stubs/Server/bin/Debug/net10.0/Server.dll

[ -f "$APP" ] || dotnet build 001_AmazonCloudDrive/src/SolraBex.csproj
[ -f "$SERVER" ] || dotnet build stubs/Server/Server.csproj

mkdir -p "$DATA/files/config" "$HOME_DIR/Library/Application Support/SolraBex"
LOG="$DATA/server.log"
dotnet "$SERVER" --port 0 --data "$DATA" >"$LOG" 2>&1 &
SERVER_PID=$!
trap 'kill $SERVER_PID 2>/dev/null; wait $SERVER_PID 2>/dev/null || true' EXIT
URL=""
for _ in $(seq 300); do
    URL=$(sed -n 's/^listening //p' "$LOG" | head -n 1)
    [ -n "$URL" ] && break
    kill -0 $SERVER_PID 2>/dev/null || { cat "$LOG" >&2; exit 1; }
    sleep 0.1
done
[ -n "$URL" ] || { echo "stand-in server did not start" >&2; exit 1; }

# Every service host points at the server. The same JSON is the server's all.config, because
# the settings worker replaces app-settings.json with the fetched remote settings.
SETTINGS=$(cat <<EOF
{
  "NotificationsEndpoint": "$URL/v1/desktop/notifications",
  "CloudDriveDiscoveryUrl": "$URL",
  "SignInPageUrlFormat": "$URL/ap/signin?",
  "TokenServiceUrl": "$URL",
  "SettingsCdnUrl": "$URL",
  "KillSwitchUrl": "$URL",
  "DownloadsUrl": "$URL",
  "UpdatesUrl": "$URL",
  "InstallerUrl": "$URL",
  "DetLogsUrl": "$URL",
  "DeviceMetricsUrl": "$URL",
  "CrashReportsUrl": "$URL",
  "ReleaseNotesUrl": "$URL",
  "EnableBacktrace": false
}
EOF
)
echo "$SETTINGS" > "$HOME_DIR/Library/Application Support/SolraBex/app-settings.json"
echo "$SETTINGS" > "$DATA/files/config/all.config"

echo "stand-in server: $URL (data: $DATA, log: $LOG)"
echo "home: $HOME_DIR"
echo "logs: $HOME_DIR/Library/Logs/SolraBex"
export PATH="$PWD/stubs/FileBrowser:$PATH"  # the file browser stand-in (xdg-open)
export PATH="$PWD/stubs/DiskUtil:$PATH"  # the diskutil stand-in
set +e
HOME="$HOME_DIR" dotnet "$APP" "$@"
CODE=$?
echo "program exited with code $CODE"
exit $CODE
