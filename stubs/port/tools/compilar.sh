#!/bin/bash
# Sustituto de tools/compilar.sh del port (el de verdad recompila build/recomp con
# CMake y Ninja y enlaza asura.exe). Este escribe asura.exe como un guion que dice de
# qué se compiló, con los pasos "== i/3" y las líneas "[i/n]" de ninja.
set -u
fail() { echo "ERROR: $*"; exit 1; }
cd "$(dirname "$0")/.." || exit 1
[ "${1:-}" = "--enlazar" ] || echo "== 1/3 Comprobando build/recomp"
ls build/recomp/*.cpp >/dev/null 2>&1 || fail "no hay nada traducido en build/recomp: ejecuta setup.sh"
[ "${1:-}" = "--enlazar" ] || echo "== 2/3 Compilando"
n=$(ls build/recomp/*.cpp | wc -l); i=0
for f in build/recomp/*.cpp; do i=$((i + 1)); echo "[$i/$n] Building CXX object $f.obj"; done
[ "${1:-}" = "--enlazar" ] || echo "== 3/3 Enlazando"
{ echo '#!/bin/bash'; echo "echo \"asura.exe (sustituto), de $n archivos de build/recomp\""; } > asura.exe && chmod +x asura.exe || fail "no se pudo escribir asura.exe"
echo "asura.exe listo"
