/*
 * Pairs two ResponseInfo results from a live update, one for the item and one labelled ES.
 */
using ApiModels;

namespace ApiModels.PIM
{
    public class PimLiveUpdatesResponse
    {
        public ResponseInfo ItemResponse { get; set; }
        public ResponseInfo ESResponse { get; set; }
    }
}
