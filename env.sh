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
# NetApp filer stand-in (stubs/NetAppFiler): its ONTAPI port (stands for the filer's HTTP port 80), admin login,
# NetBIOS name and data folder (share list). Its shares are the folders /127.0.0.1/<share>.
export NETAPP_FILER_PORT="${NETAPP_FILER_PORT:-18080}"
export NETAPP_FILER_USER="${NETAPP_FILER_USER:-root}"
export NETAPP_FILER_PASSWORD="${NETAPP_FILER_PASSWORD:-netapp}"
export NETAPP_FILER_NAME="${NETAPP_FILER_NAME:-FILER1}"
export NETAPP_FILER_DATA="${NETAPP_FILER_DATA:-$SECURITY_ROOT/out/NetAppFiler}"
# Windows Service Control Manager stand-in (stubs/sc): the sc command and the folder of its registry.
export PATH="$SECURITY_ROOT/stubs/sc:$PATH"
export SC_REGISTRY="${SC_REGISTRY:-$SECURITY_ROOT/out/SCM}"
# Syslog collector stand-in (stubs/SyslogCollector): its port on 127.0.0.1 (UDP and TCP).
export SYSLOG_PORT="${SYSLOG_PORT:-5514}"
# SQL Server stand-in (stubs/SqlServer, see README): its port, its data folder and the SQL login the tests use.
export SQLSERVER_PORT="${SQLSERVER_PORT:-1433}"
export SQLSERVER_DATA="${SQLSERVER_DATA:-$SECURITY_ROOT/out/SqlData}"
export SQLSERVER_USER="${SQLSERVER_USER:-sa}"
export SQLSERVER_PASSWORD="${SQLSERVER_PASSWORD:-StandIn-sa-1}"
