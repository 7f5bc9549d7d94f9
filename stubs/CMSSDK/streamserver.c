/* StreamServerDll.dll stand-in: a plain stand-in for the stream server behind VMS's
   [DllImport("StreamServerDll.dll")] (cdecl). No video: it keeps the slot map only,
   slot index -> (site uid, channel), which CMSSDK.dll reads back. */
#include <windows.h>

#define SLOTS 256
static struct { int used, uid, ch; } map[SLOTS];

__declspec(dllexport) void __cdecl stream_server_set_uidch_map_ind(int uid, int ch, int ind, BOOL add)
{
    if (ind < 0 || ind >= SLOTS)
        return;
    if (add)
        map[ind].used = 1, map[ind].uid = uid, map[ind].ch = ch;
    else if (map[ind].used && map[ind].uid == uid && map[ind].ch == ch)
        map[ind].used = 0;
}

/* For CMSSDK.dll only: the slot's uid and channel; 0 when the slot is free. */
__declspec(dllexport) int __cdecl stream_server_get_uidch_map_ind(int ind, int *uid, int *ch)
{
    if (ind < 0 || ind >= SLOTS || !map[ind].used)
        return 0;
    *uid = map[ind].uid, *ch = map[ind].ch;
    return 1;
}
