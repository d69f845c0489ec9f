/*
 * Handler signature for events that hand over the affected ParFile directly.
 */
using ZalroRel.ViewModels;

namespace ZalroRel.View
{
    public delegate void ParFileChangedHandler(object sender, ParFile parfile);
}
