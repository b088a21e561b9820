#!/bin/sh
# Stand-in for the Windows ticket printer that PrintDocument prints the logo on, not a real printer:
# starts CUPS (as root) and adds one raw queue per name given, whose output goes to /dev/null.
#   sh stubs/cups/iniciar.sh NOMBRE...
corriendo() { lpstat -r 2>/dev/null | grep -qx 'scheduler is running'; }
grep -q '^FileDevice Yes' /etc/cups/cups-files.conf || echo 'FileDevice Yes' >> /etc/cups/cups-files.conf
corriendo || cupsd
i=0
until corriendo || [ $i -ge 50 ]; do sleep 0.2; i=$((i + 1)); done
for nombre in "$@"; do
    lpadmin -p "$nombre" -E -v file:///dev/null -m raw
done
