/*
 * Stand-in for the MQ queue manager: the ten MQ API entry points that MQServer.cs (mqm.dll) and
 * MQClient.cs (mqic32.dll) declare, built into libmqm.so and libmqic32.so. It is not MQ; it keeps
 * queues as folders so that the library and the programs can run where no queue manager exists.
 *
 * $MQSTUB_ROOT (default /tmp/mqstub) holds one folder per queue manager and, inside it, one folder
 * per queue: making the folders defines them. The empty manager name means $MQSTUB_DEFAULT_QMGR.
 * In a queue folder a message is a file "m<time>-<pid>-<n>" holding the MQMD as put, then the
 * data; a set attribute is a file "a<selector>"; "p..." is a put and "g..." a get not yet
 * committed, "i..." and "o..." mark handles open for input and output.
 */
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef int MQLONG;

/* Laid out as MQBase.cs marshals them. */
typedef struct {
	char StrucId[4]; MQLONG Version, ObjectType;
	char ObjectName[48], ObjectQMgrName[48], DynamicQName[48], AlternateUserId[12];
	MQLONG RecsPresent, KnownDestCount, UnknownDestCount, InvalidDestCount;
	MQLONG ObjectRecOffset, ResponseRecOffset, ObjectRecPtr, ResponseRecPtr;
	char AlternateSecurityId[40], ResolvedQName[48], ResolvedQMgrName[48];
} MQOD;

typedef struct {
	char StrucId[4]; MQLONG Version, Report, MsgType, Expiry, Feedback, Encoding, CodedCharSetId;
	char Format[8]; MQLONG Priority, Persistence; char MsgId[24], CorrelId[24];
	MQLONG BackoutCount; char ReplyToQ[48], ReplyToQMgr[48], UserIdentifier[12];
	char AccountingToken[32], ApplIdentityData[32]; MQLONG PutApplType; char PutApplName[28];
	char PutDate[8], PutTime[8], ApplOriginData[4], GroupId[24];
	MQLONG MsgSeqNumber, Offset, MsgFlags, OriginalLength;
} MQMD;

typedef struct {
	char StrucId[4]; MQLONG Version, Options, WaitInterval, Signal1, Signal2;
	char ResolvedQName[48]; MQLONG MatchOptions;
	char GroupStatus, SegmentStatus, Segmentation, Reserved1, MsgToken[16];
	MQLONG ReturnedLength;
} MQGMO;

typedef struct {
	char StrucId[4]; MQLONG Version, Options, Timeout, Context;
	MQLONG KnownDestCount, UnknownDestCount, InvalidDestCount;
	char ResolvedQName[48], ResolvedQMgrName[48];
	MQLONG RecsPresent, PutMsgRecFields, PutMsgRecOffset, ResponseRecOffset, PutMsgRecPtr, ResponseRecPtr;
} MQPMO;

_Static_assert(sizeof(MQMD) == 364, "MQMD as MQBase.cs marshals it");

#define NAME 48
#define HANDLES 256
#define MQOO_INPUT (1 | 2 | 4)
#define MQOO_OUTPUT 16
#define MQOO_INQUIRE 32
#define MQOO_SET 64
#define MQOT_Q_MGR 5
#define MQGMO_WAIT 1
#define MQGMO_SYNCPOINT 2
#define MQGMO_ACCEPT_TRUNCATED_MSG 64
#define MQPMO_SYNCPOINT 2
#define MQMO_MATCH_MSG_ID 1
#define MQMO_MATCH_CORREL_ID 2

/* One unit of work not yet committed: a put ("p...") or a claimed get ("g...") file. */
struct work { char path[PATH_MAX]; int get; struct work *next; };

static struct conn { int used; char qmgr[NAME + 1], dir[PATH_MAX]; struct work *work; } conns[HANDLES];
static struct obj { int used, hconn, type, options; char name[NAME + 1], qmgr[NAME + 1], dir[PATH_MAX]; } objs[HANDLES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int counter;

/* Attributes with MQ's defaults; -1 marks the ones counted from the folder. */
struct attr { int selector, value; const char *text; };
static const struct attr queueAttrs[] = {
	{20, 1}, {9, 0}, {10, 0}, {15, 5000}, {13, 4194304}, {23, 1}, {24, 0}, {26, 0}, {28, 1},
	{29, 1}, {22, 0}, {3, -1}, {17, -1}, {18, -1}, {2019, 0, ""}, {2029, 0, ""}, {2008, 0, ""}, {0}
};
static const struct attr qmgrAttrs[] = {
	{2, 819}, {13, 4194304}, {31, 530}, {14, 9}, {30, 1}, {34, 1},
	{2006, 0, ""}, {2003, 0, "SYSTEM.ADMIN.COMMAND.QUEUE"}, {0}
};

#define FAIL(code, why) do { *cc = code; *rc = why; goto out; } while (0)

/* A fixed-length name field without its blank or NUL padding. */
static void getName(char *out, const char *field) {
	int n = 0;
	while (n < NAME && field[n]) n++;
	while (n > 0 && field[n - 1] == ' ') n--;
	memcpy(out, field, n);
	out[n] = 0;
}

static void putName(char *field, const char *name, int length) {
	int n = strlen(name);
	memset(field, ' ', length);
	memcpy(field, name, n < length ? n : length);
}

static int blank(const char *field, int length) {
	for (int i = 0; i < length; i++)
		if (field[i] && field[i] != ' ') return 0;
	return 1;
}

static int isDir(const char *path) {
	struct stat st;
	return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static void managerDir(char *out, const char *qmgr) {
	const char *root = getenv("MQSTUB_ROOT");
	snprintf(out, PATH_MAX, "%s/%s", root && *root ? root : "/tmp/mqstub", qmgr);
}

static int alive(const char *file) {
	int pid = atoi(file + 1);
	return kill(pid, 0) == 0 || errno != ESRCH;
}

/* The name a "p<pid>-<hconn>-m..." or "g<pid>-<hconn>-m..." file had as a message. */
static void messagePath(char *out, const char *path) {
	const char *base = strrchr(path, '/') + 1;
	snprintf(out, PATH_MAX, "%.*s%s", (int) (base - path), path, strchr(strchr(base, '-') + 1, '-') + 1);
}

/* A claimed get goes back in its place with BackoutCount + 1; a put is dropped. */
static void backout(const char *path, int get) {
	char back[PATH_MAX];
	if (!get) { unlink(path); return; }
	int fd = open(path, O_RDWR);
	MQMD md;
	if (fd >= 0 && read(fd, &md, sizeof md) == sizeof md) {
		md.BackoutCount++;
		pwrite(fd, &md, sizeof md, 0);
	}
	if (fd >= 0) close(fd);
	messagePath(back, path);
	rename(path, back);
}

/* Backs out what processes that have ended left uncommitted in a queue, and drops their marks. */
static void recover(const char *dir) {
	DIR *d = opendir(dir);
	struct dirent *e;
	char path[PATH_MAX];
	while (d && (e = readdir(d))) {
		if (!strchr("pgiot", e->d_name[0]) || !e->d_name[1] || alive(e->d_name)) continue;
		snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
		if (e->d_name[0] == 'g') backout(path, 1);
		else unlink(path);
	}
	if (d) closedir(d);
}

static int isMessage(const struct dirent *e) { return e->d_name[0] == 'm'; }

static int countFiles(const char *dir, char kind) {
	struct dirent **list;
	int n = scandir(dir, &list, NULL, alphasort), count = 0;
	for (int i = 0; i < n; i++) {
		if (list[i]->d_name[0] == kind && (kind == 'm' || alive(list[i]->d_name))) count++;
		free(list[i]);
	}
	if (n >= 0) free(list);
	return count;
}

static int connected(int hConn) {
	return hConn >= 1 && hConn < HANDLES && conns[hConn].used;
}

static struct obj *object(int hConn, int hObj, MQLONG *rc) {
	if (!connected(hConn)) { *rc = 2018; return NULL; }
	if (hObj < 1 || hObj >= HANDLES || !objs[hObj].used || objs[hObj].hconn != hConn) { *rc = 2019; return NULL; }
	return &objs[hObj];
}

static const struct attr *known(struct obj *o, int selector) {
	for (const struct attr *a = o->type == MQOT_Q_MGR ? qmgrAttrs : queueAttrs; a->selector; a++)
		if (a->selector == selector) return a;
	return NULL;
}

/* The value set in the object's folder, else the default; text attributes come blank-padded. */
static int attribute(struct obj *o, const struct attr *a, char *text) {
	char path[PATH_MAX], value[NAME + 1] = "";
	if (a->value == -1)
		return countFiles(o->dir, a->selector == 3 ? 'm' : a->selector == 17 ? 'i' : 'o');
	snprintf(path, sizeof path, "%s/a%d", o->dir, a->selector);
	FILE *f = fopen(path, "r");
	int found = f && fgets(value, sizeof value, f);
	if (f) fclose(f);
	if (text) putName(text, found ? value : a->text, NAME);
	return found ? atoi(value) : a->value;
}

static void addWork(int hConn, const char *path, int get) {
	struct work *w = calloc(1, sizeof *w);
	snprintf(w->path, sizeof w->path, "%s", path);
	w->get = get;
	w->next = conns[hConn].work;
	conns[hConn].work = w;
}

static void endWork(int hConn, int commit) {
	char path[PATH_MAX];
	while (conns[hConn].work) {
		struct work *w = conns[hConn].work;
		conns[hConn].work = w->next;
		if (!commit) backout(w->path, w->get);
		else if (w->get) unlink(w->path);
		else { messagePath(path, w->path); rename(w->path, path); }
		free(w);
	}
}

/* The file that marks handle hObj open for input ('i') or output ('o'). */
static void markPath(char *path, int hObj, char kind) {
	snprintf(path, PATH_MAX, "%s/%c%d-%d", objs[hObj].dir, kind, getpid(), hObj);
}

static void closeObject(int hObj) {
	char path[PATH_MAX];
	markPath(path, hObj, 'i');
	unlink(path);
	markPath(path, hObj, 'o');
	unlink(path);
	objs[hObj].used = 0;
}

static void mark(int hObj, char kind) {
	char path[PATH_MAX];
	markPath(path, hObj, kind);
	close(open(path, O_WRONLY | O_CREAT, 0644));
}

void MQCONN(char *qMgrName, MQLONG *hConn, MQLONG *cc, MQLONG *rc) {
	char name[NAME + 1], dir[PATH_MAX];
	const char *qmgr = name;
	pthread_mutex_lock(&lock);
	*cc = 0; *rc = 0;
	getName(name, qMgrName);
	if (!*name) qmgr = getenv("MQSTUB_DEFAULT_QMGR") ? getenv("MQSTUB_DEFAULT_QMGR") : "";
	managerDir(dir, qmgr);
	if (!*qmgr || strlen(qmgr) > NAME || !isDir(dir)) FAIL(2, 2058);
	int h = 1;
	while (h < HANDLES && conns[h].used) h++;
	if (h == HANDLES) FAIL(2, 2025);
	conns[h].used = 1;
	snprintf(conns[h].dir, sizeof conns[h].dir, "%s", dir);
	snprintf(conns[h].qmgr, sizeof conns[h].qmgr, "%s", qmgr);
	*hConn = h;
out:
	pthread_mutex_unlock(&lock);
}

void MQDISC(MQLONG *hConn, MQLONG *cc, MQLONG *rc) {
	pthread_mutex_lock(&lock);
	*cc = 0; *rc = 0;
	if (!connected(*hConn)) FAIL(2, 2018);
	endWork(*hConn, 1);
	for (int o = 1; o < HANDLES; o++)
		if (objs[o].used && objs[o].hconn == *hConn) closeObject(o);
	conns[*hConn].used = 0;
	*hConn = -1;
out:
	pthread_mutex_unlock(&lock);
}

void MQOPEN(MQLONG hConn, MQOD *od, MQLONG options, MQLONG *hObj, MQLONG *cc, MQLONG *rc) {
	char queue[NAME + 1], qmgr[NAME + 1], dir[PATH_MAX];
	pthread_mutex_lock(&lock);
	*cc = 0; *rc = 0;
	if (!connected(hConn)) FAIL(2, 2018);
	int h = 1;
	while (h < HANDLES && objs[h].used) h++;
	if (h == HANDLES) FAIL(2, 2017);
	struct obj *o = &objs[h];
	if (od->ObjectType == MQOT_Q_MGR) {
		if (options & (MQOO_INPUT | MQOO_OUTPUT)) FAIL(2, 2045);
		snprintf(queue, sizeof queue, "%s", conns[hConn].qmgr);
		snprintf(qmgr, sizeof qmgr, "%s", conns[hConn].qmgr);
		snprintf(o->dir, sizeof o->dir, "%s", conns[hConn].dir);
	} else {
		getName(queue, od->ObjectName);
		getName(qmgr, od->ObjectQMgrName);
		if (!*qmgr) snprintf(qmgr, sizeof qmgr, "%s", conns[hConn].qmgr);
		managerDir(dir, qmgr);
		if (!isDir(dir)) FAIL(2, 2087);
		snprintf(o->dir, sizeof o->dir, "%s/%s", dir, queue);
		if (!*queue || !isDir(o->dir)) FAIL(2, 2085);
		recover(o->dir);
	}
	o->used = 1; o->hconn = hConn; o->type = od->ObjectType; o->options = options;
	snprintf(o->name, sizeof o->name, "%s", queue);
	snprintf(o->qmgr, sizeof o->qmgr, "%s", qmgr);
	if (options & MQOO_INPUT) mark(h, 'i');
	if (options & MQOO_OUTPUT) mark(h, 'o');
	putName(od->ResolvedQName, queue, NAME);
	putName(od->ResolvedQMgrName, qmgr, NAME);
	*hObj = h;
out:
	pthread_mutex_unlock(&lock);
}

void MQCLOSE(MQLONG hConn, MQLONG *hObj, MQLONG options, MQLONG *cc, MQLONG *rc) {
	pthread_mutex_lock(&lock);
	*cc = 0; *rc = 0;
	if (!object(hConn, *hObj, rc)) FAIL(2, *rc);
	closeObject(*hObj);
	*hObj = -1;
out:
	pthread_mutex_unlock(&lock);
}

void MQPUT(MQLONG hConn, MQLONG hObj, MQMD *md, MQPMO *pmo, MQLONG length, char *buffer, MQLONG *cc, MQLONG *rc) {
	char name[64], temp[PATH_MAX], path[PATH_MAX], stamp[32];
	struct timespec now;
	pthread_mutex_lock(&lock);
	*cc = 0; *rc = 0;
	struct obj *o = object(hConn, hObj, rc);
	if (!o) FAIL(2, *rc);
	if (!(o->options & MQOO_OUTPUT)) FAIL(2, 2039);
	if (attribute(o, known(o, 10), NULL) == 1) FAIL(2, 2051);
	clock_gettime(CLOCK_REALTIME, &now);
	snprintf(name, sizeof name, "m%020lld-%010d-%06d",
		(long long) now.tv_sec * 1000000000 + now.tv_nsec, getpid(), ++counter % 1000000);
	if (blank(md->MsgId, 24)) {
		int id[6] = {0x42555453, getpid(), (int) now.tv_sec, (int) now.tv_nsec, counter, hConn};
		memcpy(md->MsgId, id, 24);
	}
	strftime(stamp, sizeof stamp, "%Y%m%d%H%M%S", gmtime(&now.tv_sec));
	snprintf(stamp + 14, sizeof stamp - 14, "%02ld", now.tv_nsec / 10000000);
	memcpy(md->PutDate, stamp, 8);
	memcpy(md->PutTime, stamp + 8, 8);
	if (!blank(md->ReplyToQ, NAME) && blank(md->ReplyToQMgr, NAME))
		putName(md->ReplyToQMgr, conns[hConn].qmgr, NAME);
	putName(pmo->ResolvedQName, o->name, NAME);
	putName(pmo->ResolvedQMgrName, o->qmgr, NAME);
	snprintf(temp, sizeof temp, "%s/t%d-%s", o->dir, getpid(), name);
	if (pmo->Options & MQPMO_SYNCPOINT)
		snprintf(path, sizeof path, "%s/p%d-%d-%s", o->dir, getpid(), hConn, name);
	else
		snprintf(path, sizeof path, "%s/%s", o->dir, name);
	int fd = open(temp, O_WRONLY | O_CREAT | O_EXCL, 0644);
	int written = fd >= 0 && write(fd, md, sizeof *md) == sizeof *md && write(fd, buffer, length) == length;
	if (fd >= 0) close(fd);
	if (!written || rename(temp, path) != 0) { unlink(temp); FAIL(2, 2102); }
	if (pmo->Options & MQPMO_SYNCPOINT) addWork(hConn, path, 0);
out:
	pthread_mutex_unlock(&lock);
}

static int matches(const MQMD *want, const MQMD *have, int matchOptions) {
	if ((matchOptions & MQMO_MATCH_MSG_ID) && !blank(want->MsgId, 24) && memcmp(want->MsgId, have->MsgId, 24))
		return 0;
	if ((matchOptions & MQMO_MATCH_CORREL_ID) && !blank(want->CorrelId, 24) && memcmp(want->CorrelId, have->CorrelId, 24))
		return 0;
	return 1;
}

/* Takes the first matching message in arrival order, claiming it by renaming its file. */
static int take(struct obj *o, int hConn, MQMD *md, MQGMO *gmo, int bufferLength, char *buffer, MQLONG *dataLength, MQLONG *cc, MQLONG *rc) {
	struct dirent **list;
	char path[PATH_MAX], claimed[PATH_MAX];
	MQMD have;
	int found = 0, n = scandir(o->dir, &list, isMessage, alphasort);
	for (int i = 0; i < n; i++) {
		if (!found) {
			snprintf(path, sizeof path, "%s/%s", o->dir, list[i]->d_name);
			int fd = open(path, O_RDONLY);
			struct stat st;
			if (fd >= 0 && fstat(fd, &st) == 0 && read(fd, &have, sizeof have) == sizeof have
				&& matches(md, &have, gmo->MatchOptions)) {
				int size = st.st_size - sizeof have;
				*dataLength = size;
				if (size > bufferLength && !(gmo->Options & MQGMO_ACCEPT_TRUNCATED_MSG)) {
					*md = have; *cc = 1; *rc = 2080; found = 1;
				} else {
					snprintf(claimed, sizeof claimed, "%s/g%d-%d-%s", o->dir, getpid(), hConn, list[i]->d_name);
					if (rename(path, claimed) == 0) {
						int copy = size < bufferLength ? size : bufferLength;
						found = pread(fd, buffer, copy, sizeof have) == copy;
						*md = have;
						putName(gmo->ResolvedQName, o->name, NAME);
						gmo->ReturnedLength = copy;
						if (size > bufferLength) { *cc = 1; *rc = 2079; }
						if (gmo->Options & MQGMO_SYNCPOINT) addWork(hConn, claimed, 1);
						else unlink(claimed);
					}
				}
			}
			if (fd >= 0) close(fd);
		}
		free(list[i]);
	}
	if (n >= 0) free(list);
	return found;
}

void MQGET(MQLONG hConn, MQLONG hObj, MQMD *md, MQGMO *gmo, MQLONG bufferLength, char *buffer, MQLONG *dataLength, MQLONG *cc, MQLONG *rc) {
	struct timespec start, now;
	clock_gettime(CLOCK_MONOTONIC, &start);
	pthread_mutex_lock(&lock);
	*cc = 0; *rc = 0;
	for (;;) {
		struct obj *o = object(hConn, hObj, rc);
		if (!o) FAIL(2, *rc);
		if (!(o->options & MQOO_INPUT)) FAIL(2, 2037);
		if (attribute(o, known(o, 9), NULL) == 1) FAIL(2, 2016);
		if (take(o, hConn, md, gmo, bufferLength, buffer, dataLength, cc, rc)) goto out;
		clock_gettime(CLOCK_MONOTONIC, &now);
		long waited = ((now.tv_sec - start.tv_sec) * 1000000000LL + now.tv_nsec - start.tv_nsec) / 1000000;
		if (!(gmo->Options & MQGMO_WAIT) || (gmo->WaitInterval >= 0 && waited >= gmo->WaitInterval))
			FAIL(2, 2033);
		pthread_mutex_unlock(&lock);
		usleep(10000);
		pthread_mutex_lock(&lock);
	}
out:
	pthread_mutex_unlock(&lock);
}

static void attributes(MQLONG hConn, MQLONG hObj, MQLONG count, MQLONG *selectors, MQLONG intCount, MQLONG *ints, MQLONG charLength, char *chars, MQLONG *cc, MQLONG *rc, int set) {
	char path[PATH_MAX], value[NAME + 1];
	int nInt = 0, nChar = 0;
	pthread_mutex_lock(&lock);
	*cc = 0; *rc = 0;
	struct obj *o = object(hConn, hObj, rc);
	if (!o) FAIL(2, *rc);
	if (!(o->options & (set ? MQOO_SET : MQOO_INQUIRE))) FAIL(2, set ? 2040 : 2038);
	for (int i = 0; i < count; i++) {
		const struct attr *a = known(o, selectors[i]);
		if (!a) FAIL(2, 2067);
		int isText = a->selector >= 2000;
		if (isText ? nChar + NAME > charLength : nInt >= intCount) FAIL(2, isText ? 2006 : 2022);
		if (set) {
			snprintf(path, sizeof path, "%s/a%d", o->dir, a->selector);
			FILE *f = fopen(path, "w");
			if (!f) FAIL(2, 2102);
			if (isText) { getName(value, chars + nChar); fputs(value, f); }
			else fprintf(f, "%d", ints[nInt]);
			fclose(f);
		} else if (isText)
			attribute(o, a, chars + nChar);
		else
			ints[nInt] = attribute(o, a, NULL);
		if (isText) nChar += NAME; else nInt++;
	}
out:
	pthread_mutex_unlock(&lock);
}

void MQINQ(MQLONG hConn, MQLONG hObj, MQLONG count, MQLONG *selectors, MQLONG intCount, MQLONG *ints, MQLONG charLength, char *chars, MQLONG *cc, MQLONG *rc) {
	attributes(hConn, hObj, count, selectors, intCount, ints, charLength, chars, cc, rc, 0);
}

void MQSET(MQLONG hConn, MQLONG hObj, MQLONG count, MQLONG *selectors, MQLONG intCount, MQLONG *ints, MQLONG charLength, char *chars, MQLONG *cc, MQLONG *rc) {
	attributes(hConn, hObj, count, selectors, intCount, ints, charLength, chars, cc, rc, 1);
}

static void finish(MQLONG hConn, MQLONG *cc, MQLONG *rc, int commit) {
	pthread_mutex_lock(&lock);
	*cc = 0; *rc = 0;
	if (!connected(hConn)) { *cc = 2; *rc = 2018; }
	else endWork(hConn, commit);
	pthread_mutex_unlock(&lock);
}

void MQCMIT(MQLONG hConn, MQLONG *cc, MQLONG *rc) { finish(hConn, cc, rc, 1); }

void MQBACK(MQLONG hConn, MQLONG *cc, MQLONG *rc) { finish(hConn, cc, rc, 0); }
