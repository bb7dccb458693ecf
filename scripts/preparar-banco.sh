#!/usr/bin/env bash
# Prepara o banco do cliente: PostgreSQL acessado por ODBC (driver "PostgreSQL Unicode").
# Uso: scripts/preparar-banco.sh [nome]   (nome do banco e do DSN; padrão: licencas)
# Instala o que faltar, sobe o cluster, cria usuário e banco, grava o DSN em /etc/odbc.ini e carrega o schema.
# Pode ser rodado de novo sem prejuízo.
set -euo pipefail
nome="${1:-licencas}"
raiz="$(cd "$(dirname "$0")/.." && pwd)"
sudo_cmd=""; [ "$(id -u)" -eq 0 ] || sudo_cmd="sudo"

if ! command -v pg_ctlcluster >/dev/null || ! command -v odbcinst >/dev/null || ! odbcinst -q -d 2>/dev/null | grep -q "PostgreSQL Unicode"; then
    $sudo_cmd apt-get update -qq
    DEBIAN_FRONTEND=noninteractive $sudo_cmd apt-get install -y -qq postgresql unixodbc odbc-postgresql >/dev/null
fi

versao="$(ls /usr/lib/postgresql | sort -V | tail -n 1)"
pg_lsclusters -h | grep -q "^$versao *main " || $sudo_cmd pg_createcluster "$versao" main
$sudo_cmd pg_ctlcluster "$versao" main start 2>/dev/null || true
for i in $(seq 1 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done

psql_pg() { $sudo_cmd runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
psql_pg -c "do \$\$ begin if not exists (select from pg_roles where rolname = 'licencas') then create role licencas login password 'licencas'; end if; end \$\$;"
psql_pg -tAc "select 1 from pg_database where datname = '$nome'" | grep -q 1 || psql_pg -c "create database \"$nome\" owner licencas"

odbc=/etc/odbc.ini
touch "$odbc"
awk -v s="[$nome]" '/^\[/{pular=($0==s)} !pular' "$odbc" > "$odbc.tmp"
cat >> "$odbc.tmp" <<INI
[$nome]
Driver=PostgreSQL Unicode
Servername=127.0.0.1
Port=5432
Database=$nome
INI
$sudo_cmd mv "$odbc.tmp" "$odbc"

PGPASSWORD=licencas PGOPTIONS="-c client_min_messages=warning" psql -v ON_ERROR_STOP=1 -q -h 127.0.0.1 -U licencas -d "$nome" -f "$raiz/src/Banco/schema.sql"
echo "Banco $nome pronto (DSN $nome)."
