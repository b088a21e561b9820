/*
 * Stand-in for the Windows print spooler (winspool.drv), not the real one: the ticket and label
 * printers are devices. Built with gcc as libwinspool.Drv.so, it takes the raw jobs that
 * Utils.Utils sends and appends each job's bytes to "<printer name>.prn" in the folder named by
 * WINSPOOL_DIR (the current folder when it is not set).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct
{
    char ruta[4096];
    FILE *archivo;
} Impresora;

int OpenPrinterA(const char *nombre, Impresora **impresora, void *predeterminado)
{
    const char *carpeta = getenv("WINSPOOL_DIR");
    if (nombre == NULL || impresora == NULL)
    {
        return 0;
    }
    *impresora = calloc(1, sizeof(Impresora));
    snprintf((*impresora)->ruta, sizeof((*impresora)->ruta), "%s/%s.prn", carpeta ? carpeta : ".", nombre);
    return 1;
}

unsigned int StartDocPrinterA(Impresora *impresora, unsigned int nivel, void *documento)
{
    impresora->archivo = fopen(impresora->ruta, "ab");
    return impresora->archivo != NULL;
}

int StartPagePrinter(Impresora *impresora)
{
    return 1;
}

int WritePrinter(Impresora *impresora, const void *datos, unsigned int cantidad, unsigned int *escritos)
{
    *escritos = (unsigned int)fwrite(datos, 1, cantidad, impresora->archivo);
    return *escritos == cantidad;
}

int EndPagePrinter(Impresora *impresora)
{
    return 1;
}

int EndDocPrinter(Impresora *impresora)
{
    int cerrado = fclose(impresora->archivo) == 0;
    impresora->archivo = NULL;
    return cerrado;
}

int ClosePrinter(Impresora *impresora)
{
    free(impresora);
    return 1;
}
