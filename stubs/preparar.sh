#!/bin/bash
# Prepares this machine for the stand-in portals (run as root; safe to run again): the packages
# the runs need, the portal hosts pointed at 127.0.0.1, a local CA and a site certificate made
# here (in /etc/ssl/portais, never committed) and the CA trusted by Chromium for this user.
set -e
apt-get update -qq
DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel chromium chromium-driver xvfb xauth openbox libnss3-tools curl openssl >/dev/null
grep -q contaonline.claro.com.br /etc/hosts || echo "127.0.0.1 contaonline.claro.com.br login.vivo.com.br www.vivo.com.br" >> /etc/hosts
certs=/etc/ssl/portais
if [ ! -f $certs/site.crt ]; then
  mkdir -p $certs
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Portais stand-in CA" -keyout $certs/ca.key -out $certs/ca.crt 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=contaonline.claro.com.br" -keyout $certs/site.key -out $certs/site.csr 2>/dev/null
  printf "subjectAltName=DNS:contaonline.claro.com.br,DNS:login.vivo.com.br,DNS:www.vivo.com.br\nextendedKeyUsage=serverAuth\n" > $certs/site.ext
  openssl x509 -req -in $certs/site.csr -CA $certs/ca.crt -CAkey $certs/ca.key -CAcreateserial -days 365 -extfile $certs/site.ext -out $certs/site.crt 2>/dev/null
fi
nss=sql:$HOME/.pki/nssdb
mkdir -p $HOME/.pki/nssdb
[ -f $HOME/.pki/nssdb/cert9.db ] || certutil -d $nss -N --empty-password
certutil -d $nss -D -n portais-ca 2>/dev/null || true
certutil -d $nss -A -t "C,," -n portais-ca -i $certs/ca.crt
