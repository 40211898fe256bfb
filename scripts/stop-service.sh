#!/bin/bash
# Stops the service that scripts/start-service.sh started.
PID=$(cat /tmp/syleZa.lock)
kill "$PID"
while kill -0 "$PID" 2>/dev/null; do sleep 0.5; done
echo "service stopped"
