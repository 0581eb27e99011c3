#!/bin/bash
# Starts the test directory on 127.0.0.1:389 (a few users, carl disabled), unless it answers already.
cd "$(dirname "$0")"
ldapsearch -x -H ldap://127.0.0.1:389 -s base -b "" >/dev/null 2>&1 && exit 0
rm -rf /tmp/uat-slapd && mkdir -p /tmp/uat-slapd/db
slapadd -f slapd.conf -l data.ldif || exit 1
slapd -f slapd.conf -h ldap://127.0.0.1:389/ || exit 1
for i in $(seq 20); do
    ldapsearch -x -H ldap://127.0.0.1:389 -s base -b "" >/dev/null 2>&1 && exit 0
    sleep 0.5
done
exit 1
