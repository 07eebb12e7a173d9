#!/bin/bash
# Sustituto de setup.sh del port (el de verdad analiza el EBOOT.elf, traduce el código
# del PPU a C++ y compila asura.exe con clang). Este hace las mismas comprobaciones y
# deja los mismos archivos, con el mismo formato de salida: pasos "== i/6" y líneas
# "[i/n]" como las de ninja, y "ERROR: motivo" al fallar.
EBOOT_SHA1=94e8d948e71cd5d59271d2ecfa8286c39d2b30a9
set -u
fail() { echo "ERROR: $*"; exit 1; }
cd "$(dirname "$0")" || exit 1

echo "== 1/6 Comprobando el EBOOT.elf"
[ $# -ge 1 ] && [ -f "$1" ] || fail "no encuentro el EBOOT.elf (uso: ./setup.sh RUTA/EBOOT.elf)"
sum=$(sha1sum "$1" | cut -d' ' -f1)
[ "$sum" = "$EBOOT_SHA1" ] || fail "ese EBOOT.elf no es el analizado (sha1 $sum)"

echo "== 2/6 Comprobando las herramientas"
command -v cygpath >/dev/null || fail "falta cygpath: ejecuta esto desde MSYS2"

echo "== 3/6 Leyendo lanzador.ini"
juego=$(sed -n 's/^juego=//p' lanzador.ini 2>/dev/null | tr -d '\r')
[ -n "$juego" ] || fail "lanzador.ini no dice dónde está el juego (juego=)"
echo "juego: $juego"

echo "== 4/6 Analizando"
mkdir -p datos build/recomp || fail "no se pudo crear build/recomp"
cp "$1" datos/EBOOT.elf || fail "no se pudo copiar el EBOOT.elf a datos"

echo "== 5/6 Recompilando el PPU a C++"
n=4
for i in $(seq 1 $n); do
  printf '// ppu_%04d, de EBOOT.elf %s\n' "$i" "$sum" > "build/recomp/ppu_$i.cpp" || fail "no se pudo escribir build/recomp/ppu_$i.cpp"
  echo "[$i/$n] ppu_$i.cpp"
done

echo "== 6/6 Compilando"
bash tools/compilar.sh --enlazar || exit 1
