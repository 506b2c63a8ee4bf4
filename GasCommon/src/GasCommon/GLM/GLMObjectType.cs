/*
 * Names the GLM message and element kinds that ObjectFactory.Get turns into new instances; not
 * every member has a mapping.
 */
namespace GasCommon.GLM {
    public enum GLMObjectType {
        GLMConnect,
        GLMConnectDone,
        GLMGetData,
        GLMGetDataDone,
        xSpecialColumns,
        xColumn,
        xDR,
        GLMGetViewList,
        GLMGetViewListDone,
        GLMSendData,
        GLMSendDataDone,
        GLMSendAttributes,
        GLMSendAttributesDone,
        xColourAttribute
    }


}
