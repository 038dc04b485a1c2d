#!/usr/bin/env bash
# Starts the program as a user does, on the stand-ins: the simulated control box behind its serial
# pseudo-terminals (stubs/sim.sh), the remote access relay when its script exists, then the launcher,
# which starts Calvoro.CB.SDT.GUI.exe. Runs under the current DISPLAY, or under Xvfb when there is none.
# Waits until the program has ended (also across a restart through the launcher), then stops the stand-ins.
# Arguments are handed to the launcher, e.g. ./start.sh /unzip=archive.zip or /pid=<pid of a running GUI>.
# Build first: bash test.sh (or dotnet build Calvoro.CB.SDT.sln).
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"

# True while a Calvoro.CB.SDT.GUI.exe of this display runs, or the launcher that waits to start it again.
gui_running() {
  local p
  for p in $(pgrep -f 'Calvoro\.CB\.SDT\.(GUI|AppLauncher)\.exe' || true); do
    tr '\0' '\n' <"/proc/$p/environ" 2>/dev/null | grep -qx "DISPLAY=$DISPLAY" && return 0
  done
  return 1
}

if [ "${1:-}" = "--in-display" ]; then
  shift
  cd "$root/bin/app"
  mono Calvoro.CB.SDT.AppLauncher.exe "$@"
  sleep 2
  while gui_running; do sleep 1; done
  exit 0
fi

bash "$root/stubs/sim.sh" start
[ -f "$root/stubs/relay.sh" ] && bash "$root/stubs/relay.sh" start
stop_stand_ins() {
  [ -f "$root/stubs/relay.sh" ] && bash "$root/stubs/relay.sh" stop
  bash "$root/stubs/sim.sh" stop
}
trap stop_stand_ins EXIT

export MONO_IOMAP=all
export LD_PRELOAD="$root/bin/ttyshim.so"
if [ -n "${DISPLAY:-}" ]; then
  bash "$root/start.sh" --in-display "$@"
else
  # -noreset: the launcher's and the program's connections must not meet a server resetting after the last client left.
  xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" bash "$root/start.sh" --in-display "$@"
fi
