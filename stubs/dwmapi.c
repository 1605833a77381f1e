/* Stand-in for Windows' dwmapi.dll, which Mono has no copy of: the dark title bar has nothing to
   set under X11, so the call reports success. */
int DwmSetWindowAttribute(void *hwnd, int atributo, int *valor, int tamano)
{
    return 0;
}
