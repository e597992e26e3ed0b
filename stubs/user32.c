/* Stand-in for GetInputState of Windows' user32.dll, which Mono on Linux loads as libuser32.so.
   The window's input queue is not visible from here, so it always reports pending input and the
   sample pumps the window's events on every check: STOP stays clickable. */
int GetInputState(void)
{
	return 1;
}
