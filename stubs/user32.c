/* Stand-in for the Windows calls that GMTray makes, built as libUser32.so.
 * Global atoms (kernel32): a table that outlives the process, one file per atom in
 * $TMPDIR/gmtray-atoms (default /tmp), named by the atom's number and holding its name.
 * FindWindowA (User32): a top-level window on $DISPLAY whose WM_CLASS class is the given class
 * and, when a title is given, whose name is that title; 0 when there is none or no display. */
#include <dirent.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

static const char *atom_dir(void)
{
    static char dir[4096];
    const char *tmp = getenv("TMPDIR");
    snprintf(dir, sizeof dir, "%s/gmtray-atoms", tmp && *tmp ? tmp : "/tmp");
    mkdir(dir, 0777);
    return dir;
}

unsigned short GlobalFindAtom(const char *name)
{
    DIR *d = opendir(atom_dir());
    struct dirent *e;
    unsigned short atom = 0;
    char path[8192], text[256];

    while (d && !atom && (e = readdir(d))) {
        snprintf(path, sizeof path, "%s/%s", atom_dir(), e->d_name);
        FILE *f = e->d_name[0] != '.' ? fopen(path, "r") : NULL;
        if (f) {
            size_t n = fread(text, 1, sizeof text - 1, f);
            text[n] = 0;
            if (strcasecmp(text, name) == 0)
                atom = (unsigned short)atoi(e->d_name);
            fclose(f);
        }
    }
    if (d)
        closedir(d);
    return atom;
}

unsigned short GlobalAddAtom(const char *name)
{
    unsigned short atom = GlobalFindAtom(name);
    char path[8192];

    for (unsigned a = 0xC000; !atom && a <= 0xFFFF; a++) {
        snprintf(path, sizeof path, "%s/%u", atom_dir(), a);
        int fd = open(path, O_WRONLY | O_CREAT | O_EXCL, 0666);
        if (fd >= 0) {
            write(fd, name, strlen(name));
            close(fd);
            atom = (unsigned short)a;
        }
    }
    return atom;
}

/* Gives 0 when the atom is removed, else the atom itself. */
unsigned short GlobalDeleteAtom(unsigned short atom)
{
    char path[8192];
    snprintf(path, sizeof path, "%s/%u", atom_dir(), atom);
    return unlink(path) == 0 ? 0 : atom;
}

void *FindWindowA(const char *cls, const char *title)
{
    Display *dpy = XOpenDisplay(NULL);
    Window root, parent, *kids = NULL, found = 0;
    unsigned n = 0;

    if (!dpy)
        return NULL;
    XQueryTree(dpy, DefaultRootWindow(dpy), &root, &parent, &kids, &n);
    for (unsigned i = 0; i < n && !found; i++) {
        XClassHint hint = { 0 };
        char *name = NULL;
        if (XGetClassHint(dpy, kids[i], &hint)) {
            if ((!cls || strcmp(hint.res_class, cls) == 0) &&
                (!title || (XFetchName(dpy, kids[i], &name) && strcmp(name, title) == 0)))
                found = kids[i];
            XFree(hint.res_name);
            XFree(hint.res_class);
            if (name)
                XFree(name);
        }
    }
    if (kids)
        XFree(kids);
    XCloseDisplay(dpy);
    return (void *)found;
}
