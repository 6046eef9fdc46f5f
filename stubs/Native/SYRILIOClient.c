/* Stand-in for the native SYRILIOClient library (PlatformScript's stat record): add records a fighter's stats per camp and key, isEqaulStat answers 0 when the stats match the record (or none was kept) and 1 when they differ, release forgets every record. */
#include <stdlib.h>

typedef struct Stat { int camp, key, atk, def, hp, hpMax; float criRate, criDmgRate, accuracyRate, resisRate, atkSpeed; struct Stat *next; } Stat;
static Stat *s_stats;

static Stat *find(int camp, int key)
{
	Stat *s;
	for (s = s_stats; s; s = s->next) if (s->camp == camp && s->key == key) return s;
	return 0;
}

void add(int camp, int key, int atk, int def, int hp, int hpMax, float criRate, float criDmgRate, float accuracyRate, float resisRate, float atkSpeed)
{
	Stat *s = find(camp, key);
	if (!s) { s = (Stat *)calloc(1, sizeof(Stat)); s->camp = camp; s->key = key; s->next = s_stats; s_stats = s; }
	s->atk = atk; s->def = def; s->hp = hp; s->hpMax = hpMax;
	s->criRate = criRate; s->criDmgRate = criDmgRate; s->accuracyRate = accuracyRate; s->resisRate = resisRate; s->atkSpeed = atkSpeed;
}

int isEqaulStat(int camp, int key, int atk, int def, int hp, int hpMax, float criRate, float criDmgRate, float accuracyRate, float resisRate, float atkSpeed)
{
	Stat *s = find(camp, key);
	(void)hp;
	if (!s) return 0;
	return (s->atk != atk || s->def != def || s->hpMax != hpMax || s->criRate != criRate || s->criDmgRate != criDmgRate
		|| s->accuracyRate != accuracyRate || s->resisRate != resisRate || s->atkSpeed != atkSpeed) ? 1 : 0;
}

void release(void)
{
	while (s_stats) { Stat *n = s_stats->next; free(s_stats); s_stats = n; }
}
