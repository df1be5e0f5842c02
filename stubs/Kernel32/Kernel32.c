/* Stand-in for the Windows console API SetConsoleCtrlHandler (Kernel32) that TelsaLia imports:
 * Linux has no console control handlers, so it takes the handler and reports success; Ctrl+C
 * ends the program as any Linux signal does. Built by TelsaLia.csproj as libKernel32.so. */
int SetConsoleCtrlHandler(void *handler, int add)
{
    return 1;
}
