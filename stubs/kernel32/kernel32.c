/*
 * Stand-in for kernel32.dll's GetPrivateProfileStringA, a Windows API that Mono does not have.
 * ZenvatoConfiguration calls it to read PROGRAMPATH from the [INSTALL] section of the Zenvato INI
 * file; Sage.Zenvato.API.Resolver.dll.config maps kernel32.dll to this library under Mono.
 * Build: gcc -shared -fPIC -o libkernel32.so kernel32.c
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

/* Cuts the blanks and line ends from both sides of s, in place. */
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

/* Copies at most size - 1 characters of value and the terminator; returns the number copied. */
static unsigned int copy_value(const char *value, char *buffer, unsigned int size)
{
    unsigned int length = strlen(value);
    if (size == 0)
        return 0;
    if (length > size - 1)
        length = size - 1;
    memcpy(buffer, value, length);
    buffer[length] = '\0';
    return length;
}

unsigned int GetPrivateProfileStringA(const char *section, const char *key, const char *def,
                                      char *buffer, unsigned int size, const char *file_name)
{
    char path[4096], line[4096], *text, *equals;
    int in_section = 0;
    unsigned int copied, i;
    FILE *file;

    /* The caller passes a Windows path: a backslash is read as '/'. */
    for (i = 0; file_name[i] != '\0' && i < sizeof(path) - 1; i++)
        path[i] = file_name[i] == '\\' ? '/' : file_name[i];
    path[i] = '\0';

    file = fopen(path, "r");
    if (file != NULL)
    {
        while (fgets(line, sizeof(line), file) != NULL)
        {
            text = trim(line);
            if (*text == '[')
            {
                char *close = strchr(text, ']');
                if (close != NULL)
                    *close = '\0';
                in_section = strcasecmp(trim(text + 1), section) == 0;
            }
            else if (in_section && (equals = strchr(text, '=')) != NULL)
            {
                *equals = '\0';
                if (strcasecmp(trim(text), key) == 0)
                {
                    copied = copy_value(trim(equals + 1), buffer, size);
                    fclose(file);
                    return copied;
                }
            }
        }
        fclose(file);
    }
    return copy_value(def != NULL ? def : "", buffer, size);
}
