#!/usr/bin/env bash
# Starts the MongoDB stand-in on 127.0.0.1:27017, waits for its port, runs the given command, stops it.
dotnet run "$(dirname "$0")/MongoServer.cs" & server=$!
for i in $(seq 300); do (echo > /dev/tcp/127.0.0.1/27017) 2>/dev/null && break; sleep 1; done
"$@"; rc=$?
pkill -P $server; kill $server
exit $rc
