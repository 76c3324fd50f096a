/*
 * Empty page record type implementing IBelmevelPage, with no fields of its own.
 */
using Brilarex.Data;

namespace belmevel.Internal
{
    public class BelmevelPage : IBelmevelPage
    {
        public BelmevelPage()
        {

        }
    }
}
