/* Stand-in for Windows' shcore.dll: Program.Main asks for per-monitor DPI awareness, which has no
   meaning here, so the call only reports success (S_OK). */
int SetProcessDpiAwareness(int value)
{
    (void)value;
    return 0;
}
