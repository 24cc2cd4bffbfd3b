# Starts and stops the services the tests and the examples need; sourced by scripts/test.sh,
# or run as `bash scripts/services.sh start|stop` to keep them up for the start commands.
STARTED=()
start_services() { :; }
stop_services() { :; }
