/*
 * Exposes one public BsGame field, Game, which starts out null.
 */
using Bs;

public class SROptions
{
    public BsGame Game;
}
