/* Stand-in for the native macOS StoreKit plugin that OSXInAppPurchaseManager and OSXMessage call
   (Apple's store is not rebuilt). The store's products are read from OSXStoreKitProducts.txt beside
   this library, one "id|title|description|localized price|price|currency code|symbol" a line.
   It answers at once through the handlers that the manager hands over. A purchase answers unpaid
   unless a test calls OSXStoreKitStandIn_SetPurchaseAnswer. It calls no server. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

typedef void (*callback) (int result, const char *message);
enum { START, INIT_FAILED, DATA, VERIFIED, DEFERRED, BOUGHT, FAILED, RESTORED };
enum { UNPAID, BOUGHT_ANSWER, DEFERRED_ANSWER };

static callback handlers[8];
static int purchase_answer = UNPAID, receipts;
/* owned holds the restore message of each owned product, "\nid|0|receipt" each. */
static char product_file[4096], products[16384], owned[16384], last_receipt[256];

void _OSXSetCallback (int index, callback handler) { handlers[index] = handler; }

void OSXStoreKitStandIn_SetPurchaseAnswer (int answer) { purchase_answer = answer; }

void OSXStoreKitStandIn_SetProductFile (const char *path) { snprintf (product_file, sizeof product_file, "%s", path); }

/* Reads the product file into products, after a leading newline; -1 when it can't be read. */
static int read_products (void)
{
	Dl_info info;
	FILE *f;
	size_t n;
	if (!product_file[0]) {
		const char *slash = dladdr ((void *)read_products, &info) ? strrchr (info.dli_fname, '/') : NULL;
		snprintf (product_file, sizeof product_file, "%.*sOSXStoreKitProducts.txt", slash ? (int)(slash - info.dli_fname + 1) : 0, slash ? info.dli_fname : "");
	}
	if (!(f = fopen (product_file, "r")))
		return -1;
	n = fread (products + 1, 1, sizeof products - 2, f);
	products[0] = '\n';
	products[n + 1] = 0;
	fclose (f);
	return 0;
}

/* Finds "\nkey|" in text; returns the line after the newline, or NULL. */
static const char *find_line (const char *text, const char *key)
{
	char pattern[512];
	const char *line;
	snprintf (pattern, sizeof pattern, "\n%s|", key);
	line = strstr (text, pattern);
	return line ? line + 1 : NULL;
}

void _OSXLoadStore (const char *ids)
{
	char list[4096], reply[16384] = "", *id, *save;
	const char *line;
	handlers[START] (1, "");
	if (read_products () < 0) {
		handlers[INIT_FAILED] (0, "1|The store's product data can't be read");
		return;
	}
	snprintf (list, sizeof list, "%s", ids);
	for (id = strtok_r (list, ",", &save); id; id = strtok_r (NULL, ",", &save)) {
		if ((line = find_line (products, id)))
			snprintf (reply + strlen (reply), sizeof reply - strlen (reply), "%s%.*s", reply[0] ? "|" : "", (int)strcspn (line, "\r\n"), line);
	}
	handlers[DATA] (1, reply);
}

void _OSXBuyProduct (const char *id)
{
	char message[1024];
	if (read_products () < 0 || !find_line (products, id)) {
		snprintf (message, sizeof message, "%s|Unknown product", id);
		handlers[FAILED] (0, message);
	} else if (purchase_answer == DEFERRED_ANSWER) {
		handlers[DEFERRED] (1, id);
	} else if (purchase_answer == BOUGHT_ANSWER) {
		snprintf (last_receipt, sizeof last_receipt, "receipt-%d-%s", ++receipts, id);
		if (!find_line (owned, id))
			snprintf (owned + strlen (owned), sizeof owned - strlen (owned), "\n%s|0|%s", id, last_receipt);
		snprintf (message, sizeof message, "%s|1|%s", id, last_receipt);
		handlers[BOUGHT] (1, message);
	} else {
		snprintf (message, sizeof message, "%s|Payment was not made", id);
		handlers[FAILED] (0, message);
	}
}

void _OSXRestorePurchases (void)
{
	char list[16384], *message, *save;
	snprintf (list, sizeof list, "%s", owned);
	for (message = strtok_r (list, "\n", &save); message; message = strtok_r (NULL, "\n", &save))
		handlers[BOUGHT] (1, message);
	handlers[RESTORED] (1, "");
}

void _OSXVerifyLastPurchase (const char *url)
{
	char message[1024];
	if (last_receipt[0])
		snprintf (message, sizeof message, "0|{\"status\":0,\"receipt\":\"%s\"}|%s", last_receipt, last_receipt);
	else
		snprintf (message, sizeof message, "1|{\"status\":1}|");
	handlers[VERIFIED] (1, message);
}

void _OSXShowMessage (const char *title, const char *message)
{
	printf ("[Alert] %s: %s\n", title, message);
	fflush (stdout);
}
