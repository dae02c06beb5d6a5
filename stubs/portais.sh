#!/bin/bash
# Runs a command with the stand-in portals up (stubs/portais, after stubs/preparar.sh): starts the
# sites app, waits until it answers, runs the command under Xvfb with openbox and the environment
# the program needs, as uid 1000 in a user namespace when called as root (Chromium refuses root),
# then stops the sites app. Exits with the command's code.
set -u
aqui=$(cd "$(dirname "$0")" && pwd)
saida="$aqui/portais/bin/sites"
dotnet build "$aqui/portais" -c Release -o "$saida" -v q -nologo -nodeReuse:false -p:UseSharedCompilation=false >/dev/null || { echo "portais: build failed"; exit 1; }
dotnet "$saida/portais.dll" & sites=$!
for _ in $(seq 60); do
  curl -s -o /dev/null --cacert /etc/ssl/portais/ca.crt https://contaonline.claro.com.br/webbow/login/initPJ_oqe.do && break
  sleep 1
done
export LANG=pt_BR.UTF-8 MONO_IOMAP=all SE_CHROMEDRIVER=/usr/bin/chromedriver
comando=(xvfb-run -a bash -c 'openbox >/dev/null 2>&1 & exec "$@"' portais "$@")
# A PID namespace of its own: what the command leaves running (browsers, drivers) ends with it.
[ "$(id -u)" = 0 ] && comando=(unshare -U --map-user=1000 --map-group=1000 --pid --fork -- bash -c '"$@"; exit $?' portais "${comando[@]}")
"${comando[@]}"
codigo=$?
kill $sites
exit $codigo
