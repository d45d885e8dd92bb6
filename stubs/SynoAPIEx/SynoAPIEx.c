/*
 * Stand-in for the vendor's SynoAPIEx.dll, the library of the USB fingerprint key, which can't
 * be had here. It is not the vendor's code: it does the key's work in memory for the entry points
 * that Util/FPManagerAPI.cs calls, with its signatures and VariableList's status codes.
 *
 * - keys.txt in the current directory: how many keys are plugged in (1 without that file).
 * - sensor.txt in the current directory: the finger on the sensor (missing or empty: none).
 *   A finger's image and feature are its text; a template is the finger of ten equal features.
 * - 256 template slots, index table page 0 as a 32-byte bitmap (bit i = slot i, low bit first).
 * - 16 info pages of 32 bytes. After each search the key leaves its verdict on page 6:
 *   AES-128-ECB with the all-zero key, no padding; byte 0 of the plain text is an offset from
 *   1 to 12, and "Pass" stands at that offset on a match, "Fail" after a miss.
 *
 * Build: gcc -shared -fPIC -o libSynoAPIEx.so SynoAPIEx.c -lcrypto
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>

#define PS_OK 0
#define PS_COMM_ERR 1
#define PS_NO_FINGER 2
#define PS_NOT_SEARCHED 9
#define PS_MERGE_ERR 10
#define PS_ADDRESS_OVER 11
#define PS_INVALID_IMAGE 21
#define PS_PARAM_ERR 80
#define PS_NOT_OPEN_DEVICE 83

#define SLOTS 256
#define PAGES 16
#define PAGE_SIZE 32
#define BUFFERS 10
#define FEATURE_SIZE 64
#define VERDICT_PAGE 6

static char templates[SLOTS][FEATURE_SIZE];
static unsigned char index_table[PAGE_SIZE];
static unsigned char info[PAGES][PAGE_SIZE];
static char image[FEATURE_SIZE];
static char buffers[BUFFERS + 1][FEATURE_SIZE];
static int handle_token;
static int is_open;

/* First line of a file in the current directory, trimmed; empty and 0 returned when missing. */
static int read_line(const char *name, char *out, size_t size)
{
	FILE *f = fopen(name, "r");
	out[0] = '\0';
	if (f == NULL)
		return 0;
	if (fgets(out, (int)size, f) == NULL)
		out[0] = '\0';
	fclose(f);
	out[strcspn(out, "\r\n")] = '\0';
	return 1;
}

static int keys_plugged(void)
{
	char text[16];
	return read_line("keys.txt", text, sizeof text) ? atoi(text) : 1;
}

static int check(void *hHandle)
{
	if (!is_open || hHandle != &handle_token)
		return PS_NOT_OPEN_DEVICE;
	return keys_plugged() > 0 ? PS_OK : PS_COMM_ERR;
}

static int is_used(int slot)
{
	return (index_table[slot / 8] >> (slot % 8)) & 1;
}

static void set_used(int slot, int used)
{
	if (used)
		index_table[slot / 8] |= (unsigned char)(1 << (slot % 8));
	else
		index_table[slot / 8] &= (unsigned char)~(1 << (slot % 8));
}

static void write_verdict(int pass)
{
	static const unsigned char key[16] = { 0 };
	unsigned char plain[PAGE_SIZE];
	int offset = 1 + rand() % 12, len = 0, i;
	EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();

	for (i = 0; i < PAGE_SIZE; i++)
		plain[i] = (unsigned char)rand();
	plain[0] = (unsigned char)offset;
	memcpy(plain + offset, pass ? "Pass" : "Fail", 4);

	EVP_EncryptInit_ex(ctx, EVP_aes_128_ecb(), NULL, key, NULL);
	EVP_CIPHER_CTX_set_padding(ctx, 0);
	EVP_EncryptUpdate(ctx, info[VERDICT_PAGE], &len, plain, PAGE_SIZE);
	EVP_EncryptFinal_ex(ctx, info[VERDICT_PAGE] + len, &len);
	EVP_CIPHER_CTX_free(ctx);
}

int PSOpenDeviceEx(void **pHandle, int nDeviceType, int iCom, int iBaud, int nPackageSize, int iDevNum)
{
	if (iDevNum < 0 || iDevNum >= keys_plugged()) {
		*pHandle = NULL;
		return PS_COMM_ERR;
	}
	is_open = 1;
	*pHandle = &handle_token;
	return PS_OK;
}

int PSGetUDiskNum(int *iNums)
{
	*iNums = keys_plugged();
	return PS_OK;
}

int PSIS917Close(void *hHandle, int nAddr)
{
	return check(hHandle);
}

int PSCloseDeviceEx(void *hHandle)
{
	int ret = check(hHandle);
	if (ret != PS_NOT_OPEN_DEVICE)
		is_open = 0;
	return ret;
}

int PSGetImage(void *hHandle, unsigned int nAddr)
{
	char finger[FEATURE_SIZE];
	int ret = check(hHandle);
	if (ret != PS_OK)
		return ret;
	read_line("sensor.txt", finger, sizeof finger);
	if (finger[0] == '\0')
		return PS_NO_FINGER;
	strcpy(image, finger);
	return PS_OK;
}

int PSGenChar(void *hHandle, unsigned int nAddr, int iBufferID)
{
	int ret = check(hHandle);
	if (ret != PS_OK)
		return ret;
	if (iBufferID < 1 || iBufferID > BUFFERS)
		return PS_PARAM_ERR;
	if (image[0] == '\0')
		return PS_INVALID_IMAGE;
	strcpy(buffers[iBufferID], image);
	return PS_OK;
}

int PSRegModule(void *hHandle, unsigned int nAddr)
{
	int i, ret = check(hHandle);
	if (ret != PS_OK)
		return ret;
	for (i = 1; i <= BUFFERS; i++) {
		if (buffers[i][0] == '\0' || strcmp(buffers[i], buffers[1]) != 0)
			return PS_MERGE_ERR;
	}
	return PS_OK;
}

int PSStoreChar(void *hHandle, unsigned int nAddr, int iBufferID, int iPageID)
{
	int ret = check(hHandle);
	if (ret != PS_OK)
		return ret;
	if (iBufferID < 1 || iBufferID > BUFFERS || buffers[iBufferID][0] == '\0')
		return PS_PARAM_ERR;
	if (iPageID < 0 || iPageID >= SLOTS)
		return PS_ADDRESS_OVER;
	strcpy(templates[iPageID], buffers[iBufferID]);
	set_used(iPageID, 1);
	return PS_OK;
}

int PSSearch(void *hHandle, unsigned int nAddr, int iBufferID, int iStartPage, int iPageNum, int *iMbAddress, int *iScore)
{
	int slot, ret = check(hHandle);
	*iMbAddress = *iScore = 0;
	if (ret != PS_OK)
		return ret;
	if (iBufferID < 1 || iBufferID > BUFFERS || buffers[iBufferID][0] == '\0')
		return PS_PARAM_ERR;
	if (iStartPage < 0 || iPageNum < 0 || iStartPage >= SLOTS)
		return PS_ADDRESS_OVER;
	for (slot = iStartPage; slot < iStartPage + iPageNum && slot < SLOTS; slot++) {
		if (is_used(slot) && strcmp(templates[slot], buffers[iBufferID]) == 0) {
			*iMbAddress = slot;
			*iScore = 100;
			write_verdict(1);
			return PS_OK;
		}
	}
	write_verdict(0);
	return PS_NOT_SEARCHED;
}

int PSDelChar(void *hHandle, unsigned int nAddr, int iStartPageID, int nDelPageNum)
{
	int slot, ret = check(hHandle);
	if (ret != PS_OK)
		return ret;
	if (iStartPageID < 0 || nDelPageNum < 1 || iStartPageID + nDelPageNum > SLOTS)
		return PS_ADDRESS_OVER;
	for (slot = iStartPageID; slot < iStartPageID + nDelPageNum; slot++) {
		templates[slot][0] = '\0';
		set_used(slot, 0);
	}
	return PS_OK;
}

int PSReadIndexTable(void *hHandle, unsigned int nAddr, int nPage, unsigned char *UserContent)
{
	int ret = check(hHandle);
	if (ret != PS_OK)
		return ret;
	if (UserContent == NULL)
		return PS_PARAM_ERR;
	/* The key has 256 slots, all of them in page 0. */
	if (nPage == 0)
		memcpy(UserContent, index_table, PAGE_SIZE);
	else
		memset(UserContent, 0, PAGE_SIZE);
	return PS_OK;
}

static int check_page(void *hHandle, int nPage, unsigned char *UserContent)
{
	int ret = check(hHandle);
	if (ret == PS_OK && (UserContent == NULL || nPage < 0 || nPage >= PAGES))
		ret = PS_PARAM_ERR;
	return ret;
}

int PSReadInfo(void *hHandle, unsigned int nAddr, int nPage, unsigned char *UserContent)
{
	int ret = check_page(hHandle, nPage, UserContent);
	if (ret == PS_OK)
		memcpy(UserContent, info[nPage], PAGE_SIZE);
	return ret;
}

int PSWriteInfo(void *hHandle, unsigned int nAddr, int nPage, unsigned char *UserContent)
{
	int ret = check_page(hHandle, nPage, UserContent);
	if (ret == PS_OK)
		memcpy(info[nPage], UserContent, PAGE_SIZE);
	return ret;
}

int PSTemplateNum(void *hHandle, unsigned int nAddr, int *iMbNum)
{
	int slot, ret = check(hHandle);
	*iMbNum = 0;
	if (ret != PS_OK)
		return ret;
	for (slot = 0; slot < SLOTS; slot++)
		*iMbNum += is_used(slot);
	return PS_OK;
}
