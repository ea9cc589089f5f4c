// STAND-IN for the Kongregate JavaScript API, the portal that hosts the game: sign-in, stats and
// Kreds billing. It is loaded in its place when the game runs outside Kongregate. The player is a
// signed-in local user, stats are only logged to the console, every purchase is answered unpaid,
// and there are no items to restore.
window.kongregateAPI = (function () {
    var api = {
        services: {
            getUserId: function () { return 1; },
            getUsername: function () { return "LocalPlayer"; },
            getGameAuthToken: function () { return "local-token"; },
            showRegistrationBox: function () { console.log("Kongregate stand-in: registration box requested."); }
        },
        stats: {
            submit: function (name, value) { console.log("Kongregate stand-in: stat " + name + " = " + value); }
        },
        mtx: {
            purchaseItems: function (items, callback) {
                console.log("Kongregate stand-in: purchase of " + items.join(", ") + " not paid.");
                callback({ success: false });
            },
            requestUserItemList: function (username, callback) {
                callback({ success: true, data: [] });
            }
        }
    };
    return {
        loadAPI: function (callback) { setTimeout(callback, 0); },
        getAPI: function () { return api; }
    };
})();
