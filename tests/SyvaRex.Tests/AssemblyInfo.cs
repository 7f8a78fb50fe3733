using Xunit;

// Les services du programme sont statiques (drapeaux, sessions, stockages) : les tests passent l'un après l'autre.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
