// A plain stand-in for the game's own server: the crossover variables (gtCrossoverManager.SetVar) that a player of
// this game sets for the sister game, kept per player; the sister game reads them back. The sister game's own crossover
// service (the code's address for it, which the engine stand-in's host table sends here) has the same routes under that
// address's path, with a store of its own: the sister game's player's variables, which this game reads
// (gtCrossGameData.GetAllVars). The sister game itself doesn't run here: a test sets its variables, as it would.
using System.Collections.Generic;

namespace GameServer
{
    public sealed partial class Server
    {
        partial void RegisterCrossover();

        partial void RegisterCrossover()
        {
            RegisterCrossoverVariables("/");
            RegisterCrossoverVariables(sisterGamePath);
        }

        /// <summary>The crossover routes under that path, with a store of their own.</summary>
        void RegisterCrossoverVariables(string path)
        {
            var vars = new Dictionary<string, Dictionary<string, object>>();

            // POST xover_set/<player>/<var>/<value>: the player's variable set to the value.
            Route(path + "xover_set/", call =>
            {
                if (call.Parts.Length < 3) return Answer.Error(400, "No variable and value");
                if (!vars.ContainsKey(call.Part(0))) vars[call.Part(0)] = new Dictionary<string, object>();
                vars[call.Part(0)][call.Part(1)] = call.Part(2);
                return Answer.Json(new Dictionary<string, object>());
            });

            // GET xover_get/<player>: {"vars": {the player's variables}}, as the other game reads them.
            Route(path + "xover_get/", call =>
            {
                Dictionary<string, object> kept;
                if (!vars.TryGetValue(call.Part(0), out kept)) return Answer.Error(404, "No crossover variables for that player");
                return Answer.Json(new Dictionary<string, object> { { "vars", kept } });
            });
        }
    }
}
