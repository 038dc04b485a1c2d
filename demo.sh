#!/usr/bin/env bash
# Starts the 003 demo form (under the current DISPLAY, or Xvfb when there is none).
set -euo pipefail
cd "$(dirname "$0")/bin/app"
if [ -n "${DISPLAY:-}" ]; then exec mono CustomControls.exe; else exec xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" mono CustomControls.exe; fi
