#!/bin/bash
# Sustituto de lanzador.sh del port (el de verdad compila el lanzador AsurasWrath.exe y,
# sin AW_SIN_ACCESO_DIRECTO, crea su acceso directo). Este escribe AsurasWrath.exe como un
# guion que lee lanzador.ini y apunta cada arranque en build/lanzador.log.
set -u
fail() { echo "ERROR: $*"; exit 1; }
cd "$(dirname "$0")" || exit 1
[ -f asura.exe ] || fail "falta asura.exe: ejecuta setup.sh"
cat > AsurasWrath.exe <<'FIN' || fail "no se pudo escribir AsurasWrath.exe"
#!/bin/bash
cd "$(dirname "$0")" || exit 1
echo "$(date '+%F %T') juego=$(sed -n 's/^juego=//p' lanzador.ini | tr -d '\r')" >> build/lanzador.log
FIN
chmod +x AsurasWrath.exe
[ -n "${AW_SIN_ACCESO_DIRECTO:-}" ] || echo "(el sustituto no crea accesos directos)"
echo "lanzador listo"
