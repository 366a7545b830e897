/* Stand-in for the Windows sign-in calls (advapi32 LogonUser, kernel32 CloseHandle) under Mono on Linux.
 * LogonUser checks the password against this machine's shadow file (or the shadow-format file that the
 * SIGNIN_SHADOW setting names) with crypt(3); the token it gives is the account's uid, which is what
 * Mono's WindowsIdentity takes on Linux. A bad account or password fails with ERROR_LOGON_FAILURE. */
#include <crypt.h>
#include <errno.h>
#include <pwd.h>
#include <shadow.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_LOGON_FAILURE 1326

static int stored_hash(const char *user, char *hash, size_t size)
{
    const char *path = getenv("SIGNIN_SHADOW");
    FILE *file = fopen(path && *path ? path : "/etc/shadow", "r");
    struct spwd *entry;
    int found = 0;
    if (!file) return 0;
    while (!found && (entry = fgetspent(file)) != NULL)
        if (strcmp(entry->sp_namp, user) == 0 && strlen(entry->sp_pwdp) < size) {
            strcpy(hash, entry->sp_pwdp);
            found = 1;
        }
    fclose(file);
    return found;
}

int LogonUser(const char *user, const char *domain, const char *password, int type, int provider, intptr_t *token)
{
    char hash[512];
    struct passwd *account = user ? getpwnam(user) : NULL;
    const char *result;
    (void)domain; (void)type; (void)provider;
    if (account && password && stored_hash(user, hash, sizeof hash) && hash[0] == '$'
        && (result = crypt(password, hash)) != NULL && strcmp(result, hash) == 0) {
        *token = (intptr_t)account->pw_uid;
        return 1;
    }
    errno = ERROR_LOGON_FAILURE;
    return 0;
}

int CloseHandle(intptr_t handle)
{
    (void)handle; /* a uid holds nothing to release */
    return 1;
}
