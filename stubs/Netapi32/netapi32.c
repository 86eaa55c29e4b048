/* Stand-in for Windows' Netapi32.dll, which this machine lacks: only NetGetJoinInformation, which the
 * service calls for a single DC. A name that is this machine (empty, localhost, its host name, or a
 * name that resolves to one of its own addresses) answers as a computer joined to no domain
 * (workgroup status); any other name fails as an unreachable computer does (ERROR_BAD_NETPATH).
 * Built by the service's build on a machine that is not Windows, as libNetapi32.so beside the exe. */
#include <ifaddrs.h>
#include <netdb.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <netinet/in.h>
#include <unistd.h>

#define NERR_Success 0
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_BAD_NETPATH 53
#define NetSetupWorkgroupName 2

static int same_address(const struct sockaddr *a, const struct sockaddr *b)
{
    if (a == NULL || b == NULL || a->sa_family != b->sa_family)
        return 0;
    if (a->sa_family == AF_INET)
        return ((const struct sockaddr_in *)a)->sin_addr.s_addr == ((const struct sockaddr_in *)b)->sin_addr.s_addr;
    if (a->sa_family == AF_INET6)
        return memcmp(&((const struct sockaddr_in6 *)a)->sin6_addr, &((const struct sockaddr_in6 *)b)->sin6_addr, sizeof(struct in6_addr)) == 0;
    return 0;
}

static int is_this_machine(const char *name)
{
    char host[256];
    struct addrinfo *found, *a;
    struct ifaddrs *own, *i;
    int local = 0;

    if (*name == '\0' || strcasecmp(name, "localhost") == 0)
        return 1;
    if (gethostname(host, sizeof host) == 0 && strcasecmp(name, host) == 0)
        return 1;
    if (getaddrinfo(name, NULL, NULL, &found) != 0)
        return 0;
    if (getifaddrs(&own) == 0)
    {
        for (a = found; a != NULL && !local; a = a->ai_next)
            for (i = own; i != NULL && !local; i = i->ifa_next)
                local = same_address(a->ai_addr, i->ifa_addr);
        freeifaddrs(own);
    }
    freeaddrinfo(found);
    return local;
}

/* Strings are UTF-16, as Windows' wide API takes and gives them. */
int NetGetJoinInformation(const uint16_t *server, uint16_t **name, int *status)
{
    static const char workgroup[] = "WORKGROUP";
    char narrow[256];
    size_t n = 0;

    *name = NULL;
    while (server != NULL && (*server == '\\' || *server == '/'))
        server++;
    for (; server != NULL && server[n] != 0; n++)
    {
        if (n + 1 >= sizeof narrow || server[n] > 0x7f)
            return ERROR_BAD_NETPATH;
        narrow[n] = (char)server[n];
    }
    narrow[n] = '\0';
    if (!is_this_machine(narrow))
        return ERROR_BAD_NETPATH;

    *name = malloc(sizeof workgroup * sizeof(uint16_t));
    if (*name == NULL)
        return ERROR_NOT_ENOUGH_MEMORY;
    for (n = 0; n < sizeof workgroup; n++)
        (*name)[n] = (uint16_t)workgroup[n];
    *status = NetSetupWorkgroupName;
    return NERR_Success;
}
