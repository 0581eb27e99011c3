#!/bin/bash
# Builds the program and the stand-ins, makes the data folders the program uses under Mono
# and puts the uploader stand-in where SendAcct looks for Kawpdft.exe.
set -e
cd "$(dirname "$0")"
dotnet build IPS_UAT.slnx
mkdir -p /usr/share/IPS/Request /usr/share/IPS/IPSPrint /IPS/EXE
cp stubs/Kawpdft/bin/Debug/net48/Kawpdft.exe /IPS/EXE/
