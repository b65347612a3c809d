#!/bin/bash
# Stand-in for the store's SQL Server: the machine's PostgreSQL 15 on localhost, reached through
# unixODBC and psqlODBC, with database ipos holding dbo.DBExtendedProp and one row, StoreId 12.
set -e
dpkg -s unixodbc odbc-postgresql >/dev/null 2>&1 || { apt-get update; apt-get install -y unixodbc odbc-postgresql; }
data=/tmp/ipos-pgdata
pg_isready -q -h localhost || { rm -rf $data; install -d -o postgres $data
  su postgres -c "initdb -D $data -A trust >/dev/null && pg_ctl start -w -D $data -l $data/log -o '-h localhost -k $data'"; }
export PGHOST=localhost PGUSER=postgres PGOPTIONS='-c client_min_messages=warning'
psql -lqt | grep -qw ipos || createdb ipos
psql -d ipos -q -v ON_ERROR_STOP=1 -v id=12 <<'SQL'
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE TABLE IF NOT EXISTS dbo.DBExtendedProp (StoreId int);
DELETE FROM dbo.DBExtendedProp;
INSERT INTO dbo.DBExtendedProp (StoreId) VALUES (:id);
SQL
