# The environment of every start, test and CI run on this machine (source it: . ./env.sh).
SECURITY_ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export SECURITY_ROOT
# The code's backslash paths (and UNC paths \\host\share) resolve on Linux.
export MONO_IOMAP=all
# Mono's own event log store stands for the Windows event log.
export MONO_EVENTLOG_TYPE="local:$SECURITY_ROOT/out/EventLog"
mkdir -p "$SECURITY_ROOT/out/EventLog"
# WinForms programs draw on the Xvfb display.
export DISPLAY="${DISPLAY:-:99}"
# Windows Service Control Manager stand-in (stubs/sc): the sc command and the folder of its registry.
export PATH="$SECURITY_ROOT/stubs/sc:$PATH"
export SC_REGISTRY="${SC_REGISTRY:-$SECURITY_ROOT/out/SCM}"
# SQL Server stand-in (stubs/SqlServer, see README): its port, its data folder and the SQL login the tests use.
export SQLSERVER_PORT="${SQLSERVER_PORT:-1433}"
export SQLSERVER_DATA="${SQLSERVER_DATA:-$SECURITY_ROOT/out/SqlData}"
export SQLSERVER_USER="${SQLSERVER_USER:-sa}"
export SQLSERVER_PASSWORD="${SQLSERVER_PASSWORD:-StandIn-sa-1}"
