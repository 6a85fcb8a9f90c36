/* Stand-in for Windows' wininet.dll: InternetGetConnectedState answers whether a
   non-loopback network interface is up. Built as libwininet.so beside the add-in. */
#include <stddef.h>
#include <ifaddrs.h>
#include <net/if.h>

int InternetGetConnectedState(int *description, int reserved)
{
    struct ifaddrs *list, *i;
    int connected = 0;
    *description = 0;
    if (getifaddrs(&list) != 0)
        return 0;
    for (i = list; i != NULL; i = i->ifa_next)
        if ((i->ifa_flags & IFF_UP) && (i->ifa_flags & IFF_RUNNING) && !(i->ifa_flags & IFF_LOOPBACK))
            connected = 1;
    freeifaddrs(list);
    return connected;
}
