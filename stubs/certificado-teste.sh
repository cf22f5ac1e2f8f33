#!/usr/bin/env bash
# Stand-in for the A1 certificate that a user installs in Windows' certificate store: makes a
# self-signed RSA certificate with the serial that NFe.StatusServico selects and installs it, with
# its private key, in Mono's user store under ${XDG_CONFIG_HOME:-$HOME/.config}/.mono.
set -euo pipefail
loja="${XDG_CONFIG_HOME:-$HOME/.config}/.mono"
pasta=$(mktemp -d)
trap 'rm -rf "$pasta"' EXIT
cd "$pasta"
senha=teste

openssl req -x509 -newkey rsa:2048 -nodes -keyout chave.pem -out cert.pem -days 365 \
	-subj "/C=BR/O=EMPRESA TESTE LTDA/CN=EMPRESA TESTE LTDA:11222333000181" -set_serial 0x5CBC46DAEE1A46D3 2>/dev/null
openssl x509 -in cert.pem -outform DER -out cert.cer
# Mono can't read OpenSSL 3's default PFX.
openssl pkcs12 -export -in cert.pem -inkey chave.pem -out cert.pfx -passout "pass:$senha" \
	-certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1

certmgr -add -c My cert.cer
certmgr -importKey -c -p "$senha" My cert.pfx
# X509Certificate2.Verify reads the trusted certificates from this folder under Mono.
mkdir -p "$loja/new-certs/Trust"
cp cert.pem "$loja/new-certs/Trust/$(openssl x509 -in cert.pem -noout -subject_hash).0"
# Windows store names ignore case and Mono's don't: StatusServico opens "MY".
ln -sfn My "$loja/certs/MY"
