/* Stand-in for the Windows logon (advapi32 LogonUser), a sign-in service: it accepts exactly
   the accounts listed in the file that the environment variable STUB_ACCOUNTS names, one
   "domain user password" a line. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int LogonUser(const char *user, const char *domain, const char *password, int type, int provider, void **token)
{
    const char *file = getenv("STUB_ACCOUNTS");
    FILE *f = file ? fopen(file, "r") : NULL;
    char line[1024], d[256], u[256], p[256], rest[2];
    int found = 0;

    if (!f)
        return 0;
    while (!found && fgets(line, sizeof line, f))
        found = sscanf(line, "%255s %255s %255s %1s", d, u, p, rest) == 3
            && !strcmp(d, domain) && !strcmp(u, user) && !strcmp(p, password);
    fclose(f);
    if (found)
        *token = (void *)1;
    return found;
}
