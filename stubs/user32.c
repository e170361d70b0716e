/* Stand-in for Windows' User32.dll, built into libUser32.so beside PatSrch.exe.
   A window of class C is a Unix datagram socket at /tmp/C (the practice program's stand-in is
   socat listening there). FindWindow connects to it and returns the socket as the window handle,
   0 when there is none; PostMessage sends the line "MSG WPARAM LPARAM" to it. */
#include <stdio.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

int FindWindow(const char *lpClassName, const char *lpWindowName)
{
	struct sockaddr_un addr = { AF_UNIX };
	int s = socket(AF_UNIX, SOCK_DGRAM, 0);
	snprintf(addr.sun_path, sizeof addr.sun_path, "/tmp/%s", lpClassName);
	if (s >= 0 && connect(s, (struct sockaddr *)&addr, sizeof addr) == 0)
		return s;
	if (s >= 0)
		close(s);
	return 0;
}

int PostMessage(int hWnd, unsigned int Msg, int wParam, int lParam)
{
	char line[64];
	int n = snprintf(line, sizeof line, "%u %d %d\n", Msg, wParam, lParam);
	return send(hWnd, line, n, 0) == n;
}
