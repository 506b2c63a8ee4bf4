namespace GasCommon.GLM {
}
