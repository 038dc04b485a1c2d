#!/usr/bin/env bash
# Stand-in for the control box, its IB interface box and the LCI cable (README "Stand-ins"): two socat
# pseudo-terminal pairs, the program's ends linked as /dev/ttyUSB0 (LCI) and /dev/ttyUSB1 (IB), and the
# simulated box (bin/sim/ControlBoxSim.exe) on the other ends.
#   stubs/sim.sh start [register map [values file]]   (default: the MELVALIN box)
#   stubs/sim.sh stop
# A program that opens these ports runs with LD_PRELOAD=bin/ttyshim.so (built here when missing).
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
run="$root/bin/run"

stop() {
  for f in "$run"/sim.pid "$run"/socat-*.pid; do
    [ -f "$f" ] || continue
    kill "$(cat "$f")" 2>/dev/null || true
    rm -f "$f"
  done
}

case "${1:-}" in
start)
  stop
  map="$(realpath "${2:-$root/bin/app/Devices/MELVALIN/MELVALIN.xml}")"
  values="$(realpath -m "${3:-$root/stubs/ControlBoxSim/MELVALIN.values}")"
  [ -f "$root/bin/ttyshim.so" ] || gcc -shared -fPIC -O2 -o "$root/bin/ttyshim.so" "$root/stubs/ttyshim.c" -ldl
  mkdir -p "$run"
  for pair in lci:/dev/ttyUSB0 ib:/dev/ttyUSB1; do
    name=${pair%%:*}; dev=${pair#*:}
    socat "pty,raw,echo=0,link=$dev" "pty,raw,echo=0,link=$run/$name" >/dev/null 2>&1 &
    echo $! > "$run/socat-$name.pid"
  done
  for _ in $(seq 100); do [ -e "$run/lci" ] && [ -e "$run/ib" ] && break; sleep 0.05; done
  LD_PRELOAD="$root/bin/ttyshim.so" nohup mono "$root/bin/sim/ControlBoxSim.exe" --map "$map" --values "$values" \
    --lci "$run/lci" --ib "$run/ib" --ble 47010 </dev/null >"$run/sim.log" 2>&1 &
  echo $! > "$run/sim.pid"
  for _ in $(seq 300); do grep -q "running" "$run/sim.log" && break; sleep 0.1; done
  grep -q "running" "$run/sim.log" || { cat "$run/sim.log" >&2; stop; exit 1; }
  echo "simulated box: LCI on /dev/ttyUSB0, IB on /dev/ttyUSB1, BLE radio on 127.0.0.1:47010 (log: $run/sim.log)"
  ;;
stop)
  stop
  ;;
*)
  echo "usage: $0 start [map.xml [values]] | stop" >&2
  exit 2
  ;;
esac
