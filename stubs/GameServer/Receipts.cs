// A plain stand-in for receipt validation (AndroidIAPModule.GVSValidate and GVSConsume), answered by the game's server
// stand-in under the path of the code's address for it (the engine stand-in's host table sends it here):
// POST <path>validate/<store>/<game> and <path>consume/<store>/<game>, the body the store's purchase record (orderId,
// productId, purchaseToken, developerPayload) with the game's analytics and identifier data, the "nonce" header the
// transaction id, which the answer carries back. A receipt is valid only if the billing stand-in (AInAppPurchase)
// issued it and still holds it; anything else is refused. A validated receipt is kept, and consume takes only a kept
// one, once.
using System;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.Plugins.AInAppPurchase;

namespace GameServer
{
    public sealed partial class Server
    {
        partial void RegisterReceipts();

        partial void RegisterReceipts()
        {
            // The validated receipts' order ids, and those consumed.
            var validated = new HashSet<string>();
            var consumed = new HashSet<string>();

            // {"receiptValid", "isConsumed", "productId"}, as GVSHandleVerificationComplete reads it.
            Route(receiptsPath + "validate/", call =>
            {
                Dictionary<string, object> sent = call.Json();
                string product = Convert.ToString(sent["productId"]), order = Convert.ToString(sent["orderId"]);
                Receipt held = AInAppPurchase.GetReceiptBySku(product);
                var issued = held != null ? MiniJSON.Json.Deserialize(held.Data) as Dictionary<string, object> : null;
                bool valid = issued != null && issued.All(f => sent.ContainsKey(f.Key) && Convert.ToString(sent[f.Key]) == Convert.ToString(f.Value));
                if (valid) validated.Add(order);
                return Nonced(call, Answer.Json(new Dictionary<string, object>
                {
                    { "receiptValid", valid }, { "isConsumed", valid && consumed.Contains(order) }, { "productId", product },
                }));
            });

            // {"productId"}, as GVSHandleConsumeComplete reads it.
            Route(receiptsPath + "consume/", call =>
            {
                Dictionary<string, object> sent = call.Json();
                string order = Convert.ToString(sent["orderId"]);
                if (!validated.Contains(order) || !consumed.Add(order)) return Answer.Error(404, "No such validated receipt to consume");
                return Nonced(call, Answer.Json(new Dictionary<string, object> { { "productId", Convert.ToString(sent["productId"]) } }));
            });
        }

        /// <summary>The answer with the request's "nonce" header (the transaction id) carried back.</summary>
        static Answer Nonced(Call call, Answer answer)
        {
            string nonce;
            if (call.Headers.TryGetValue("nonce", out nonce)) answer.Headers["nonce"] = nonce;
            return answer;
        }
    }
}
