// Sustituto de runtime/spu_aot.cpp del port: el instalador solo lee de aquí el nombre
// del generador de SPU, para traer de otras copias del port los programas ya traducidos.
#define GENERADOR "spu_aot sustituto 1"
