#!/bin/sh
# The action of ServiceRunner.cnf: notes each time it runs in heartbeat.log beside it
date >> heartbeat.log
