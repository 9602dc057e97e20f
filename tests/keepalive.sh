#!/bin/sh
# Plays a program kept alive by KeepAliveAcction: runs until "kill" is written to the pipe it is given.
while [ "$(cat "$1" 2> /dev/null)" != kill ]; do sleep 0.2; done
rm -f "$1"
