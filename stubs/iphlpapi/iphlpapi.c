/* Stand-in for Windows' IP Helper (iphlpapi.dll), which is not part of this project and exists
 * only on Windows. It holds the one member that NetworkAdapterReader calls, GetAdaptersInfo, and
 * lists this machine's network interfaces that have a hardware address and are not loopback, in
 * the start of IP_ADAPTER_INFO that AdapterInfoTable reads. src/Reporting.csproj builds it on any
 * OS but Windows as iphlpapi.dll.so, the name that .NET's probing for iphlpapi.dll finds. */
#include <ifaddrs.h>
#include <net/if.h>
#include <netpacket/packet.h>
#include <stdint.h>
#include <string.h>

#define ERROR_BUFFER_OVERFLOW 111
#define ERROR_NO_DATA 232

typedef struct adapter_info {
    struct adapter_info *next;
    int combo_index;
    char name[260];
    char description[132];
    unsigned int address_length;
    unsigned char address[8];
} adapter_info;

static int is_adapter(const struct ifaddrs *entry)
{
    return entry->ifa_addr != NULL && entry->ifa_addr->sa_family == AF_PACKET
        && !(entry->ifa_flags & IFF_LOOPBACK)
        && ((const struct sockaddr_ll *)entry->ifa_addr)->sll_halen > 0;
}

int GetAdaptersInfo(void *buffer, int64_t *size)
{
    struct ifaddrs *list = NULL, *entry;
    int64_t count = 0;
    if (getifaddrs(&list) != 0)
        list = NULL;
    for (entry = list; entry != NULL; entry = entry->ifa_next)
        count += is_adapter(entry);
    if (count == 0 || *size < count * (int64_t)sizeof(adapter_info)) {
        freeifaddrs(list);
        if (count == 0)
            return ERROR_NO_DATA;
        *size = count * (int64_t)sizeof(adapter_info);
        return ERROR_BUFFER_OVERFLOW;
    }
    adapter_info *adapter = buffer;
    memset(adapter, 0, count * sizeof(adapter_info));
    for (entry = list; entry != NULL; entry = entry->ifa_next) {
        if (!is_adapter(entry))
            continue;
        const struct sockaddr_ll *link = (const struct sockaddr_ll *)entry->ifa_addr;
        adapter->combo_index = link->sll_ifindex;
        strncpy(adapter->name, entry->ifa_name, sizeof(adapter->name) - 1);
        adapter->address_length = link->sll_halen < 8 ? link->sll_halen : 8;
        memcpy(adapter->address, link->sll_addr, adapter->address_length);
        adapter->next = --count > 0 ? adapter + 1 : NULL;
        adapter++;
    }
    freeifaddrs(list);
    return 0;
}
