// Stand-in for the MiniJSON third-party plug-in: makes MiniJsonExtensions reachable without a using line,
// as the game's callers expect. Compiled into the game project, not into MiniJSON.csproj.
global using Boot.ThirdPartyPlugins.Json;
