#!/usr/bin/env bash
# Starts the program against the stand-in server on this machine.
# Usage: ./start.sh [--home DIR] [--data DIR] [--token-lifetime SECONDS] [--] [program arguments...]
#   --home  home folder the program runs in (default: a fresh temporary one)
#   --data  stand-in server's data folder (default: HOME/stand-in-server)
#   --token-lifetime  lifetime of the access tokens the stand-in server gives (default: 3600)
# Standard input is the user at the screen (windows, click <button>, close [<window>]; see README).
set -euo pipefail
cd "$(dirname "$0")"

HOME_DIR="" DATA="" SERVER_ARGS=()
while [ $# -gt 0 ]; do
    case "$1" in
        --home) HOME_DIR=$2; shift 2 ;;
        --data) DATA=$2; shift 2 ;;
        --token-lifetime) SERVER_ARGS+=(--token-lifetime "$2"); shift 2 ;;
        --) shift; break ;;
        *) break ;;
    esac
done
[ -n "$HOME_DIR" ] && [ -e "$HOME_DIR" ] || NEW_HOME=1
HOME_DIR=$(realpath -m "${HOME_DIR:-$(mktemp -d)}")
# A new home gets a Mac user's standard folders (the first-run window offers Pictures and Movies to back up).
[ -z "${NEW_HOME:-}" ] || mkdir -p "$HOME_DIR"/{Desktop,Documents,Downloads,Movies,Music,Pictures}
DATA=$(realpath -m "${DATA:-$HOME_DIR/stand-in-server}")
APP=$(pwd -P)/SolraBex/bin/Debug/net10.0/SolraBex.dll
SERVER=stubs/Server/bin/Debug/net10.0/Server.dll

[ -f "$APP" ] || dotnet build SolraBex/SolraBex.csproj
[ -f "$SERVER" ] || dotnet build stubs/Server/Server.csproj

mkdir -p "$DATA/files/config" "$HOME_DIR/Library/Application Support/SolraBex"
LOG="$DATA/server.log"
: >"$LOG"
dotnet "$SERVER" --port 0 --data "$DATA" "${SERVER_ARGS[@]}" >"$LOG" 2>&1 &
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
export WEBKIT_SITES="*=$URL"  # the web views fetch every web site's pages (the upgrade page) from the server
export PATH="$PWD/stubs/FileBrowser:$PATH"  # the file browser stand-in (xdg-open)
export PATH="$PWD/stubs/DiskUtil:$PATH"  # the diskutil stand-in

# start.sh becomes the keeper: it runs the program and stays while any instance of it runs (an instance that the
# program relaunches, AppRestart, is handed to the keeper, their subreaper, when the instance that started it
# exits), then stops the server and ends with the exit code of the last instance. TERM or Ctrl-C to it sends TERM,
# the program's 'quit' event, to the running instance and to any instance handed over later.
KEEPER=$(cat <<'PY'
import ctypes, os, signal, sys
ctypes.CDLL(None).prctl(36, 1, 0, 0, 0)  # PR_SET_CHILD_SUBREAPER
server, app, me, quitting = int(sys.argv[1]), sys.argv[3].encode(), os.getpid(), False
def instances():  # {pid: parent} of the processes running the program below the keeper
    procs = {}
    for p in filter(str.isdigit, os.listdir("/proc")):
        try:
            with open(f"/proc/{p}/stat") as f: parent = int(f.read().rsplit(")", 1)[1].split()[1])
            with open(f"/proc/{p}/cmdline", "rb") as f: procs[int(p)] = (parent, app in f.read().split(b"\0"))
        except (OSError, IndexError, ValueError): pass
    below = lambda p: p in procs and (procs[p][0] == me or below(procs[p][0]))
    return {p: parent for p, (parent, runs) in procs.items() if runs and below(p)}
def quit(*_):
    global quitting
    quitting = True
    for p in instances():
        try: os.kill(p, signal.SIGTERM)
        except ProcessLookupError: pass
signal.signal(signal.SIGTERM, quit)
signal.signal(signal.SIGINT, quit)
mine, code = {os.posix_spawnp(sys.argv[2], sys.argv[2:], os.environ)}, 0
while mine:
    pid, status = os.wait()
    if pid in mine:
        mine.discard(pid)
        code = os.waitstatus_to_exitcode(status)
        code = 128 - code if code < 0 else code
        handed = {p for p, parent in instances().items() if parent == me} - mine
        mine |= handed
        if quitting and handed: quit()
try:
    os.kill(server, signal.SIGTERM)
    os.waitpid(server, 0)
except (ProcessLookupError, ChildProcessError): pass
print(f"program exited with code {code}", flush=True)
sys.exit(code)
PY
)
HOME="$HOME_DIR" exec python3 -c "$KEEPER" $SERVER_PID dotnet "$APP" "$@"
