/*
 * Stand-in for the game, which cannot run here. It is not the game: it only keeps in its memory,
 * laid out as the game keeps them, the parts that the labor manager and its Memory Locator read.
 * Its first page carries a PE header with its version stamp (TimeDateStamp); a fixed arena at
 * 0x00800000 holds the creature, language and translations vectors, the creatures with their
 * names, skills and labors, the dwarven race index, and the code bytes that the Memory Locator
 * searches for. Pointers and numbers are 32-bit little-endian; strings keep their buffer at +0x04
 * (inline below capacity 16), their length at +0x14 and their capacity at +0x18; vectors keep
 * their start at +0x04 and their end at +0x08. Every number here matches the stand-in's layout
 * in src/Configuration.xml and src/MemoryLocatorConfiguration.xml.
 *
 * It prints its creatures at start and again for every line read on standard input, then waits
 * until it is ended.
 *
 * Build: gcc -no-pie -Wl,-z,separate-code -o dwarfort dwarfort.c
 * Usage: dwarfort [TimeDateStamp]
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/mman.h>
#include <sys/prctl.h>

#define IMAGE_BASE 0x00400000u
#define PE_HEADER 0x800
#define VERSION_STAMP 0x4A7D3C21u

#define ARENA 0x00800000u
#define ARENA_SIZE 0x01000000u
#define CREATURE_VECTOR (ARENA + 0x00)
#define LANGUAGE_VECTOR (ARENA + 0x10)
#define TRANSLATIONS_VECTOR (ARENA + 0x20)
#define DWARVEN_RACE_INDEX (ARENA + 0x30)
#define GROUP_TEXT (ARENA + 0x100)
#define CODE (ARENA + 0x200)
#define HEAP (ARENA + 0x1000)

#define STRING_SIZE 0x1C
#define CREATURE_SIZE 0x200
#define FIRST_NAME 0x00
#define NICK_NAME 0x1C
#define LAST_NAME 0x38
#define CUSTOM_PROFESSION 0x64
#define PROFESSION 0x80
#define ID 0x84
#define FLAGS1 0x88
#define RACE 0x8C
#define FLAGS2 0x90
#define STRENGTH 0xA0
#define AGILITY 0xA4
#define TOUGHNESS 0xA8
#define SKILL_VECTOR 0xC0
#define LABORS 0xD0
#define LABOR_COUNT 102
#define WORD_TABLE 0x1C

#define DEAD 0x2
#define DWARF 166
#define DWARF_TRANSLATION 1

struct creature {
	char first[16], nick[16], custom[16];
	int last[3], profession, id, flags1, race, strength, agility, toughness;
	int skills[4][3]; /* id, experience, level; id -1 ends the list */
	int labors[8];    /* enabled labor ids; -1 ends the list */
};

/* Everything the arena is made from. It is wiped once the arena is built, so that its text
 * stands nowhere in memory but in the arena. */
static struct {
	char language[8][16];
	char translations[4][16];
	char dwarven_words[16][16];
	char group_text[16];
	struct creature creatures[6];
} setup = {
	{ "ABBEY", "ACE", "ACORN", "AXE", "BEER", "CAVERN", "DOOR", "FORGE" },
	{ "HUMAN", "DWARF", "ELF", "GOBLIN" },
	{ "ablel", "akath", "bembul", "datan", "domas", "erith", "fikod", "kogan",
	  "litast", "mafol", "nish", "rigoth", "stukos", "udil", "zuglar", "tobul" },
	"A group of %s",
	{
		/* The Memory Locator's creature: first in the vector, with its nickname, custom
		 * profession, skills in the order of the skill patterns and labors. */
		{ "urist", "Seeker", "Tester", { 7, 3, -1 }, 0, 1001, 0, DWARF, 1200, 900, 1100,
		  { { 4, 500, 7 }, { 55, 120, 3 }, { 0, 2000, 11 }, { -1 } }, { 0, 2, 3, 9, 12, 13, -1 } },
		{ "bomrek", "", "", { 2, 13, -1 }, 0, 1002, 0, DWARF, 1000, 1000, 1000,
		  { { 0, 800, 5 }, { -1 } }, { 0, 1, 6, -1 } },
		{ "kadol", "", "", { 11, 4, -1 }, 0, 1003, 0, DWARF, 800, 1100, 950,
		  { { 0, 300, 2 }, { -1 } }, { 0, 9, -1 } },
		{ "lokum", "", "", { 14, 0, -1 }, 2, 1004, 0, DWARF, 1100, 800, 1000,
		  { { 2, 1500, 6 }, { 1, 400, 3 }, { -1 } }, { 10, 11, -1 } },
		{ "tosid", "", "", { 12, 5, -1 }, 0, 1005, DEAD, DWARF, 900, 900, 900,
		  { { -1 } }, { 0, -1 } },
		{ "", "", "", { -1 }, 0, 1006, 0, DWARF + 4, 300, 1500, 400,
		  { { -1 } }, { -1 } },
	}
};

static uint32_t heap = HEAP;

static void *at(uint32_t address) { return (void *)(uintptr_t)address; }
static void put32(uint32_t address, uint32_t value) { memcpy(at(address), &value, 4); }
static void put16(uint32_t address, uint16_t value) { memcpy(at(address), &value, 2); }
static uint32_t get32(uint32_t address) { uint32_t value; memcpy(&value, at(address), 4); return value; }

static uint32_t alloc(uint32_t size)
{
	uint32_t result = heap;
	heap += (size + 15) & ~15u;
	return result;
}

static void put_string(uint32_t address, const char *text)
{
	uint32_t length = strlen(text);
	memcpy(at(address + 0x04), text, length);
	put32(address + 0x14, length);
	put32(address + 0x18, 15);
}

static uint32_t new_string(const char *text)
{
	uint32_t address = alloc(STRING_SIZE);
	put_string(address, text);
	return address;
}

static void put_vector(uint32_t address, const uint32_t *items, int count)
{
	uint32_t start = alloc(count * 4);
	for (int i = 0; i < count; i++) put32(start + i * 4, items[i]);
	put32(address + 0x04, start);
	put32(address + 0x08, start + count * 4);
	put32(address + 0x0C, start + count * 4);
}

/* Copies a string's text out of the arena; all its strings are inline (capacity 15). */
static void get_string(uint32_t address, char *text)
{
	uint32_t length = get32(address + 0x14);
	if (length > 63) length = 63;
	memcpy(text, at(address + 0x04), length);
	text[length] = 0;
}

static void write_pe_header(uint32_t stamp)
{
	mprotect(at(IMAGE_BASE), sysconf(_SC_PAGESIZE), PROT_READ | PROT_WRITE);
	memcpy(at(IMAGE_BASE), "MZ", 2);
	put32(IMAGE_BASE + 0x3C, PE_HEADER);
	memcpy(at(IMAGE_BASE + PE_HEADER), "PE\0\0", 4);
	put32(IMAGE_BASE + PE_HEADER + 8, stamp);
}

static void build_arena(void)
{
	uint32_t items[16];

	for (int i = 0; i < 8; i++) items[i] = new_string(setup.language[i]);
	put_vector(LANGUAGE_VECTOR, items, 8);

	uint32_t words[16];
	for (int i = 0; i < 16; i++) words[i] = new_string(setup.dwarven_words[i]);
	for (int i = 0; i < 4; i++) {
		/* A translation: its name, then its word table; only the dwarven one has words. */
		items[i] = alloc(0x40);
		put_string(items[i], setup.translations[i]);
		put_vector(items[i] + WORD_TABLE, words, i == DWARF_TRANSLATION ? 16 : 0);
	}
	put_vector(TRANSLATIONS_VECTOR, items, 4);

	put32(DWARVEN_RACE_INDEX, DWARF);
	/* The text of the embark message, code that pushes its address and, a few instructions on,
	 * code that compares with the dwarven race index. */
	memcpy(at(GROUP_TEXT), setup.group_text, strlen(setup.group_text));
	static const uint8_t push[] = { 0x55, 0x8B, 0xEC, 0x68 }, cmp[] = { 0x90, 0x66, 0x39, 0x05 };
	memcpy(at(CODE), push, 4);
	put32(CODE + 4, GROUP_TEXT);
	memcpy(at(CODE + 0x0C), cmp, 4);
	put32(CODE + 0x10, DWARVEN_RACE_INDEX);

	for (int c = 0; c < 6; c++) {
		struct creature *from = &setup.creatures[c];
		uint32_t creature = items[c] = alloc(CREATURE_SIZE);
		put_string(creature + FIRST_NAME, from->first);
		put_string(creature + NICK_NAME, from->nick);
		put_string(creature + CUSTOM_PROFESSION, from->custom);
		/* Up to seven word indexes into the dwarven word table; -1 ends the name. */
		for (int i = 0, word = 0; i < 7; i++) {
			word = (word != -1 && i < 3) ? from->last[i] : -1;
			put32(creature + LAST_NAME + i * 4, word);
		}
		*(uint8_t *)at(creature + PROFESSION) = from->profession;
		put32(creature + ID, from->id);
		put32(creature + FLAGS1, from->flags1);
		put32(creature + RACE, from->race);
		put32(creature + FLAGS2, 0);
		put32(creature + STRENGTH, from->strength);
		put32(creature + AGILITY, from->agility);
		put32(creature + TOUGHNESS, from->toughness);
		uint32_t skills[4];
		int count = 0;
		for (; from->skills[count][0] != -1; count++) {
			skills[count] = alloc(8);
			put16(skills[count], from->skills[count][0]);
			put16(skills[count] + 2, from->skills[count][1]);
			put16(skills[count] + 4, from->skills[count][2]);
		}
		put_vector(creature + SKILL_VECTOR, skills, count);
		for (int i = 0; from->labors[i] != -1; i++) *(uint8_t *)at(creature + LABORS + from->labors[i]) = 1;
	}
	put_vector(CREATURE_VECTOR, items, 6);
}

/* Prints every creature of the vector as the arena holds it now. */
static void print_creatures(void)
{
	uint32_t start = get32(CREATURE_VECTOR + 4), end = get32(CREATURE_VECTOR + 8);
	uint32_t word_table = get32(get32(get32(TRANSLATIONS_VECTOR + 4) + DWARF_TRANSLATION * 4) + WORD_TABLE + 4);
	char line[512], first[64], nick[64], custom[64], word[64];

	for (uint32_t item = start; item < end; item += 4) {
		uint32_t creature = get32(item);
		get_string(creature + FIRST_NAME, first);
		get_string(creature + NICK_NAME, nick);
		get_string(creature + CUSTOM_PROFESSION, custom);
		int n = snprintf(line, sizeof line, "%u race %u%s: %s \"%s\"", get32(creature + ID), get32(creature + RACE),
		                 get32(creature + FLAGS1) & DEAD ? " dead" : "", first, nick);
		for (int i = 0; i < 7 && (int32_t)get32(creature + LAST_NAME + i * 4) != -1; i++) {
			get_string(get32(word_table + get32(creature + LAST_NAME + i * 4) * 4), word);
			n += snprintf(line + n, sizeof line - n, "%s%s", i ? "" : " ", word);
		}
		n += snprintf(line + n, sizeof line - n, ", custom profession \"%s\", labors:", custom);
		for (int i = 0; i < LABOR_COUNT; i++)
			if (*(uint8_t *)at(creature + LABORS + i)) n += snprintf(line + n, sizeof line - n, " %d", i);
		line[n++] = '\n';
		write(1, line, n);
	}
	write(1, "\n", 1);
}

int main(int argc, char **argv)
{
	uint32_t stamp = argc > 1 ? strtoul(argv[1], NULL, 0) : VERSION_STAMP;

	/* Lets another process of the same user read and write this one. */
	prctl(PR_SET_PTRACER, PR_SET_PTRACER_ANY);
	write_pe_header(stamp);
	if (mmap(at(ARENA), ARENA_SIZE, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0) != at(ARENA)) {
		perror("mmap");
		return 1;
	}
	build_arena();
	memset(&setup, 0, sizeof setup);

	print_creatures();
	char input[256];
	ssize_t count;
	while ((count = read(0, input, sizeof input)) > 0)
		for (ssize_t i = 0; i < count; i++)
			if (input[i] == '\n') print_creatures();
	for (;;) pause();
}
