/*
 * Default farmer-ward messages and omitted command names, which serve as the misc config until
 * YAML replaces them.
 */
using System;
using System.Collections.Generic;

namespace VRPCore.Data;

public class MiscConfig
{
    /// <summary>
    /// GetFarmerWardMessage in MessageData picks one of these at random; if the list is null or
    /// empty it returns its fixed fallback text instead.
    /// </summary>
    public List<string> FarmerWardNoAccessMessages { get; set; } = new List<string>
    {
        "Hands off, thief. The soil remembers.",
        "You feel eyes on your back. Put it down.",
        "Not yours. Walk away while you still can.",
        "The ward hums… as if it knows your name.",
        "Touch it again and the farmers will hear of it.",
        "Nox whispers in your ear... 𝔱𝔞𝔨𝔢 𝔦𝔱 𝔞𝔫𝔡 ℑ 𝔰𝔥𝔞𝔩𝔩 𝔱𝔞𝔨𝔢 𝔶𝔬𝔲.",
        "𝔗𝔥𝔢 𝔏𝔦𝔤𝔥𝔱 𝔰𝔢𝔢𝔰 𝔱𝔥𝔢 𝔥𝔞𝔫𝔡 𝔱𝔥𝔞𝔱 𝔠𝔬𝔳𝔢𝔱𝔰. 𝔇𝔯𝔞𝔴 𝔟𝔞𝔠𝔨, 𝔬𝔯 𝔟𝔢 𝔯𝔢𝔡𝔲𝔠𝔢𝔡 𝔱𝔬 𝔞𝔰𝔥.",
        "𝔗𝔥𝔢 𝔖𝔬𝔩𝔰𝔴𝔬𝔯𝔫 𝔰𝔬𝔴 𝔴𝔦𝔱𝔥 𝔰𝔴𝔢𝔞𝔱; 𝔱𝔥𝔢 𝔱𝔥𝔦𝔢𝔣 𝔯𝔢𝔞𝔭𝔰 𝔬𝔫𝔩𝔶 𝔰𝔬𝔯𝔯𝔬𝔴.",
        "𝔄 𝔥𝔬𝔩𝔩𝔬𝔴 𝔥𝔞𝔯𝔳𝔢𝔰𝔱 𝔣𝔬𝔯 𝔞 𝔥𝔬𝔩𝔩𝔬𝔴 𝔰𝔬𝔲𝔩. 𝔗𝔥𝔢 𝔐𝔦𝔰𝔱 𝔰𝔥𝔞𝔩𝔩 𝔟𝔢 𝔶𝔬𝔲𝔯 𝔬𝔫𝔩𝔶 𝔪𝔢𝔞𝔩.",
        "You swear the crops just *watched* you."
    };

    /// <summary>
    /// The default set is built with OrdinalIgnoreCase, so a lookup such as Contains("Laugh")
    /// matches the entry "laugh".
    /// </summary>
    public HashSet<string> OmitCommands { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "laugh", "sortcraft", "relax", "rest", "toast", "kneel", "sit", "w", "bind",
        "cry", "die", "headbang", "comehere", "roar", "help", "bow", "wave",
        "blowkiss", "thumbsup", "cower", "shrug", "ges", "point", "dance",
        "cheer", "flex", "despair", "challenge", "unbind", "ur", "nonono", "whisper", "me", "roll", "shuffle", "draw", "tarot.shuffle", "tarot.draw", "farkle.help", "farkle.start", "farkle.bank", "farkle.roll", "farkle.keep", "farkle.score", "setalias", "hide", "save", "clearalias", "say", "ping", "info", "nomap", "s", "shout", "coinflip", "vibe","loveyou" 
    };
}
