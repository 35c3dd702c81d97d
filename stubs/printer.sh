#!/usr/bin/env bash
# Stand-in for the club's receipt printer: a CUPS queue named "Receipt" that prints into PDF files
# (Debian's cups-pdf), with the CUPS scheduler running. Set ReceiptPrinter to "Receipt" to use it.
# Usage (as root): stubs/printer.sh
set -euo pipefail
command -v cupsd >/dev/null && [ -d /usr/share/ppd/cups-pdf ] || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq cups cups-pdf >/dev/null; }
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 50); do lpstat -r >/dev/null 2>&1 && break; sleep 0.2; done
lpstat -p Receipt >/dev/null 2>&1 || lpadmin -p Receipt -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_noopt.ppd 2>/dev/null
echo "printer Receipt ready"
