// The game's glue to the Kongregate JavaScript API (window.kongregateAPI), called from C# through
// JS interop. Purchases and restores call back into the PetPurchase object handed in.
window.kongregateFunctions = (function () {
    var kongregate = null;
    kongregateAPI.loadAPI(function () { kongregate = kongregateAPI.getAPI(); });

    return {
        getUserID: function () { return String(kongregate.services.getUserId()); },
        getToken: function () { return kongregate.services.getGameAuthToken(); },
        getUsername: function () { return kongregate.services.getUsername(); },
        updateTotalLevelScore: function (level) { kongregate.stats.submit("TotalLevel", level); },
        updateTotalKills: function (kills) { kongregate.stats.submit("TotalKills", kills); },
        showRegistration: function (purchase) { kongregate.services.showRegistrationBox(); },
        purchasePet: function (identifier, purchase) {
            return new Promise(function (resolve) {
                kongregate.mtx.purchaseItems([identifier], function (result) {
                    resolve(purchase.invokeMethodAsync(result.success ? "PurchaseComplete" : "PurchaseFailed"));
                });
            });
        },
        restorePurchases: function (purchase) {
            return new Promise(function (resolve) {
                kongregate.mtx.requestUserItemList(null, function (result) {
                    var items = result.success ? result.data : [];
                    Promise.all(items.map(function (item) {
                        return purchase.invokeMethodAsync("RestorePet", item.identifier);
                    })).then(resolve);
                });
            });
        }
    };
})();
