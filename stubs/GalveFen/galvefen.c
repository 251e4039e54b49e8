/* Stand-in for the GalveFen emulation engine (native library "GalveFen"); it emulates no real
 * machine. It loads a game data file (failing on a missing one), runs 60 frames a second, draws a
 * 32-bit frame from the keys it holds (one marker per player moved by that player's direction
 * keys, drawn in another colour while one of its buttons is held) and gives 16-bit stereo
 * 44100 Hz audio: a tone while a button is held, silence otherwise. Whether the players' keys are
 * separated is read from the game data ("players-keys-separated=0" makes them shared). */
#include <stdio.h>
#include <string.h>
#include <stdint.h>

#define WIDTH 320
#define HEIGHT 224
#define MARKER 16
#define PLAYERS 2
#define KEYS_PER_PLAYER 16

static uint32_t pixels[WIDTH * HEIGHT];
static int held[PLAYERS * KEYS_PER_PLAYER];
static int markerX[PLAYERS], markerY[PLAYERS];
static int loaded, separated = 1;
static unsigned tonePhase;

int galvefen_init(void)
{
    memset(held, 0, sizeof held);
    loaded = 0;
    return 1;
}

int galvefen_load_game(const char *path)
{
    char data[4096] = {0};
    FILE *f = fopen(path, "rb");
    if (!f)
        return 0;
    fread(data, 1, sizeof data - 1, f);
    fclose(f);
    separated = strstr(data, "players-keys-separated=0") == NULL;
    for (int p = 0; p < PLAYERS; p++) {
        markerX[p] = (WIDTH / (PLAYERS + 1)) * (p + 1) - MARKER / 2;
        markerY[p] = (HEIGHT - MARKER) / 2;
    }
    loaded = 1;
    return 1;
}

int galvefen_players_keys_are_separated(void) { return separated; }

static void set_key(int key, int down)
{
    if (key >= 0 && key < PLAYERS * KEYS_PER_PLAYER)
        held[key] = down;
}

void galvefen_key_down(int key) { set_key(key, 1); }
void galvefen_key_up(int key) { set_key(key, 0); }

/* Slots 0..3 of a player's block are up, down, left, right; 4..15 are its buttons, start and
 * coins. */
static int button_held(int p)
{
    for (int k = 4; k < KEYS_PER_PLAYER; k++)
        if (held[p * KEYS_PER_PLAYER + k])
            return 1;
    return 0;
}

static int clamp(int v, int max) { return v < 0 ? 0 : v > max ? max : v; }

void galvefen_run_frame(void)
{
    static const uint32_t colour[PLAYERS][2] = {{0xFFE03030, 0xFFFFE040}, {0xFF3060E0, 0xFF40E0FF}};
    if (!loaded)
        return;
    for (int i = 0; i < WIDTH * HEIGHT; i++)
        pixels[i] = 0xFF101018;
    for (int p = 0; p < PLAYERS; p++) {
        const int *k = held + p * KEYS_PER_PLAYER;
        markerX[p] = clamp(markerX[p] + 2 * (k[3] - k[2]), WIDTH - MARKER);
        markerY[p] = clamp(markerY[p] + 2 * (k[1] - k[0]), HEIGHT - MARKER);
        for (int y = 0; y < MARKER; y++)
            for (int x = 0; x < MARKER; x++)
                pixels[(markerY[p] + y) * WIDTH + markerX[p] + x] = colour[p][button_held(p)];
    }
}

int galvefen_frame_width(void) { return WIDTH; }
int galvefen_frame_height(void) { return HEIGHT; }
const uint32_t *galvefen_frame_pixels(void) { return pixels; }

/* Fills whole 4-byte stereo samples and returns the bytes written. */
int galvefen_pull_audio(unsigned char *buffer, unsigned length)
{
    int tone = 0;
    for (int p = 0; p < PLAYERS; p++)
        tone |= button_held(p);
    length -= length % 4;
    for (unsigned i = 0; i < length; i += 4) {
        /* a 441 Hz square wave: 100 samples a period at 44100 Hz */
        int16_t s = tone ? ((tonePhase++ % 100) < 50 ? 8000 : -8000) : 0;
        memcpy(buffer + i, &s, 2);
        memcpy(buffer + i + 2, &s, 2);
    }
    return (int)length;
}

void galvefen_close(void)
{
    loaded = 0;
    memset(held, 0, sizeof held);
}
