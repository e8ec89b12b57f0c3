#!/bin/sh
# Stand-in for the vendor's x64 USB-serial driver installer: says that it ran and with which
# switches, installs nothing, and exits 0.
echo "Driver installer stand-in (x64) ran with switches: $*"
exit 0
