/* Replacement for GetPrivateProfileStringA of kernel32, which Mono does not have: reads one key
 * of an ini file ([section], key=value lines, names compared without case, ';' comments).
 * Backslashes in the file's path are read as slashes. Mapped in with a Mono <dllmap>. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

static int copy_out(const char *value, char *out, int size)
{
    int n;
    if (size <= 0)
        return 0;
    n = (int)strlen(value);
    if (n > size - 1)
        n = size - 1;
    memcpy(out, value, n);
    out[n] = '\0';
    return n;
}

int GetPrivateProfileStringA(const char *section, const char *key, const char *def,
                             char *out, int size, const char *fileName)
{
    char path[4096], line[4096];
    char *p, *s, *eq;
    int inSection = 0;
    FILE *f;

    snprintf(path, sizeof path, "%s", fileName ? fileName : "");
    for (p = path; *p; p++)
        if (*p == '\\')
            *p = '/';

    f = fopen(path, "r");
    if (f != NULL)
    {
        while (fgets(line, sizeof line, f) != NULL)
        {
            s = trim(line);
            if (*s == ';' || *s == '\0')
                continue;
            if (*s == '[')
            {
                p = strchr(s, ']');
                if (p != NULL)
                    *p = '\0';
                inSection = strcasecmp(trim(s + 1), section) == 0;
                continue;
            }
            eq = strchr(s, '=');
            if (inSection && eq != NULL)
            {
                *eq = '\0';
                if (strcasecmp(trim(s), key) == 0)
                {
                    fclose(f);
                    return copy_out(trim(eq + 1), out, size);
                }
            }
        }
        fclose(f);
    }
    return copy_out(def ? def : "", out, size);
}
