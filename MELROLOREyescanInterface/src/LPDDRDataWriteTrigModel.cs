/*
 * Derives the data trigger for LPDDR writes: it supplies the Write command value and symbol and
 * the root element name for saved setups.
 */
namespace MELROLOREyescanInterface
{
    public class LPDDRDataWriteTrigModel : DataTrigModelBase
    {
        protected override string CommandValue { get { return "h8"; } }
        protected override string CommandSymbolName { get { return "Write"; } }

        protected override string TopLevelPersistenceElementName { get { return "LPDDRDataWriteTrig"; } }
    }
}
