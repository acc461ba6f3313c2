/*
 * Stand-in for the two Win32 profile functions of kernel32 that IniFile calls, which Mono on Linux
 * doesn't have. Built as libkernel32.so beside each program, where Mono finds it for
 * DllImport("kernel32").
 *
 * A Windows path such as C:\Program Files\x\config.ini is read as a path under the folder that the
 * environment variable WINDOWS_DRIVE_ROOT names (the drive letter dropped, backslashes read as
 * slashes). Like Windows, it creates no folder.
 *
 * The file holds [section] lines and key=value lines; section and key names match without regard
 * to case.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static void unix_path(const char *path, char *out, size_t size)
{
    const char *root = getenv("WINDOWS_DRIVE_ROOT");
    char *p;
    if (isalpha((unsigned char)path[0]) && path[1] == ':')
        path += 2;
    snprintf(out, size, "%s%s%s", root ? root : "", root && path[0] != '\\' && path[0] != '/' ? "/" : "", path);
    for (p = out; *p; p++)
        if (*p == '\\')
            *p = '/';
}

static char *trim(char *s)
{
    char *end = s + strlen(s);
    while (isspace((unsigned char)*s))
        s++;
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* The name of the section that this line opens, or NULL where it opens none. */
static char *section_of(char *line)
{
    char *s = trim(line), *close;
    if (*s != '[' || !(close = strchr(s, ']')))
        return NULL;
    *close = '\0';
    return trim(s + 1);
}

/* The value where this line sets key, or NULL. */
static char *value_of(char *line, const char *key)
{
    char *eq = strchr(line, '=');
    if (!eq)
        return NULL;
    *eq = '\0';
    return strcasecmp(trim(line), key) == 0 ? trim(eq + 1) : NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    char path[4096], line[4096], copy[4096];
    const char *found = def ? def : "";
    int in_section = 0;
    FILE *f;
    unix_path(file, path, sizeof path);
    if ((f = fopen(path, "r")) != NULL) {
        while (fgets(line, sizeof line, f)) {
            char *name, *value;
            strcpy(copy, line);
            if ((name = section_of(copy)) != NULL)
                in_section = strcasecmp(name, section) == 0;
            else if (in_section && (value = value_of(line, key)) != NULL) {
                found = value;
                break;
            }
        }
        fclose(f);
    }
    if (size <= 0)
        return 0;
    strncpy(ret, found, size - 1);
    ret[size - 1] = '\0';
    return (int)strlen(ret);
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file)
{
    char path[4096], tmp[4112], line[4096], copy[4096];
    int in_section = 0, seen_section = 0, written = 0;
    FILE *in, *out;
    unix_path(file, path, sizeof path);
    snprintf(tmp, sizeof tmp, "%s.tmp", path);
    if ((out = fopen(tmp, "w")) == NULL)
        return 0;
    if ((in = fopen(path, "r")) != NULL) {
        while (fgets(line, sizeof line, in)) {
            char *name;
            strcpy(copy, line);
            if ((name = section_of(copy)) != NULL) {
                if (in_section && !written) {
                    fprintf(out, "%s=%s\n", key, val);
                    written = 1;
                }
                in_section = strcasecmp(name, section) == 0;
                seen_section |= in_section;
            } else if (in_section && !written && value_of(copy, key) != NULL) {
                fprintf(out, "%s=%s\n", key, val);
                written = 1;
                continue;
            }
            fputs(line, out);
            if (line[0] && line[strlen(line) - 1] != '\n')
                fputc('\n', out);
        }
        fclose(in);
    }
    if (!written && !seen_section)
        fprintf(out, "[%s]\n", section);
    if (!written)
        fprintf(out, "%s=%s\n", key, val);
    if (fclose(out) != 0 || rename(tmp, path) != 0)
        return 0;
    return 1;
}
