#!/usr/bin/env bash
# Stand-in for the scale indicator (a device that is not here): makes a pty pair with socat, prints
# the path of the end the program opens as its serial port, and writes frames of the given weight
# into the other end until it is stopped, in the format an InstrumentSet row describes.
# usage: scale.sh WEIGHT
# The format comes from these variables; the defaults are the InstrumentSet row the program ships:
#   SCALE_START_FLAG=02 SCALE_END_FLAG=03 (hex)  SCALE_BYTE_COUNT=12 (ReportDataByteCount)
#   SCALE_START_CHECK=2 SCALE_DATA_LENGTH=6 (where the digits sit)  SCALE_DOT_PERCENT=1
#   SCALE_SEQUENCE=正序 (反序 writes the digits reversed)
# SCALE_NOISE (hex, e.g. FF41) is written before every frame; SCALE_INTERVAL is the pause in seconds.
set -euo pipefail
weight=${1:?usage: scale.sh WEIGHT}
start=${SCALE_START_FLAG:-02} end=${SCALE_END_FLAG:-03} count=${SCALE_BYTE_COUNT:-12}
startcheck=${SCALE_START_CHECK:-2} length=${SCALE_DATA_LENGTH:-6} dot=${SCALE_DOT_PERCENT:-1}
sequence=${SCALE_SEQUENCE:-正序} noise=${SCALE_NOISE:-} interval=${SCALE_INTERVAL:-0.1}

dir=$(mktemp -d "${TMPDIR:-/tmp}/cysadex-scale.XXXXXX")
socat pty,raw,echo=0,link="$dir/scale" pty,raw,echo=0,link="$dir/port" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null; rm -rf "$dir"' EXIT
trap 'exit 0' TERM INT
while [ ! -e "$dir/scale" ] || [ ! -e "$dir/port" ]; do sleep 0.05; done

# The raw reading is the weight divided by DotPercent, rounded half away from zero, zero-padded to
# the digit count.
digits=$(awk -v w="$weight" -v d="$dot" -v n="$length" 'BEGIN { r = w / d; printf "%0" n "d", r < 0 ? -int(-r + 0.5) : int(r + 0.5) }')
[ "$sequence" = 反序 ] && digits=$(rev <<< "$digits")
frame=$(sed 's/../\\x&/g' <<< "$noise")
for ((i = 0; i < count; i++)); do
  if [ $i -eq 0 ]; then frame+="\\x$start"
  elif [ $i -eq $((count - 1)) ]; then frame+="\\x$end"
  elif [ $i -ge "$startcheck" ] && [ $i -lt $((startcheck + length)) ]; then frame+=${digits:i-startcheck:1}
  else frame+=0
  fi
done

echo "$dir/port"
exec 3>"$dir/scale"
# Each write runs in the background and is waited for, so a TERM ends the script even while nobody
# reads the port and the write blocks.
while true; do
  printf "$frame" >&3 2>/dev/null &
  wait $!
  sleep "$interval"
done
