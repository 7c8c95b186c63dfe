// Stand-in for the game host (not the game itself): chat commands as the Seamarks mod creates them,
// run by the console host for the caller's player.
namespace Vintagestory.API.Common;

public class ChatCommandApi
{
    public Dictionary<string, ChatCommand> Commands { get; } = new();

    public ChatCommand Create(string commandName) => this.Commands[commandName] = new ChatCommand();
}

public class ChatCommand
{
    private bool requiresPlayer;
    private string? privilege;
    private Func<TextCommandCallingArgs, TextCommandResult>? handler;

    public string Description { get; private set; } = "";

    public ChatCommand WithDescription(string description)
    {
        this.Description = description;
        return this;
    }

    public ChatCommand RequiresPlayer()
    {
        this.requiresPlayer = true;
        return this;
    }

    public ChatCommand RequiresPrivilege(string privilege)
    {
        this.privilege = privilege;
        return this;
    }

    public ChatCommand HandleWith(Func<TextCommandCallingArgs, TextCommandResult> handler)
    {
        this.handler = handler;
        return this;
    }

    /// <summary>Runs the command for the caller, or refuses where it lacks the player or privilege.</summary>
    public TextCommandResult Execute(Player? caller)
    {
        if (this.requiresPlayer && caller == null) return TextCommandResult.Error("This command needs a player");
        if (this.privilege != null && caller?.Privileges.Contains(this.privilege) != true)
            return TextCommandResult.Error($"This command needs the privilege {this.privilege}");
        return this.handler!(new TextCommandCallingArgs { Caller = new Caller { Player = caller } });
    }
}

public class Caller
{
    public IPlayer? Player;
}

public class TextCommandCallingArgs
{
    public required Caller Caller;
}

public class TextCommandResult
{
    public bool IsError { get; private init; }
    public string StatusMessage { get; private init; } = "";

    public static TextCommandResult Success(string message) => new() { StatusMessage = message };

    public static TextCommandResult Error(string message) => new() { IsError = true, StatusMessage = message };
}
