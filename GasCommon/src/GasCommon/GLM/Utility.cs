/*
 * Supplies the GLM message types: GetTypes lists the classes the client may deserialise, Get
 * builds an empty instance from a GLMObjectType, and ToGLMType maps .NET type names to the GLM
 * column types Text or Numeric.
 */
#nullable disable
using System;
using System.Xml.Serialization;
using GasCommon.GLM;

namespace GasCommon.GLM
{
    #region Object Factory

    public static class ObjectFactory
    {
        // Get a list of Types from this file's Schema Namespace 
        public static Type[] GetTypes()
        {
            // A new array is built on each call; GLMClient_Base reads it once per instance as
            // AllowedTypes, so a message class left out here is never deserialised.
            Type[] types = new Type[]
            {
                typeof(GLMConnect),
                typeof(GLMConnectDone),
                typeof(GLMGetData),
                typeof(GLMGetDataDone),
                typeof(xSpecialColumns),
                typeof(xColumn),
                typeof(xDR),
                typeof(GLMGetViewList),
                typeof(GLMGetViewListDone),
                typeof(GLMSendData),
                typeof(GLMSendDataDone),
                typeof(GLMSendAttributes),
                typeof(GLMSendAttributesDone),
                typeof(GLMApplyAttributes),
                typeof(GLMApplyAttributesDone),
                typeof(xColourAttributes),
                typeof(xColourAttribute)
            };
            return types;
        }

        public static object Get(Type t)
        {
            object msgIn = new object();
          
            return msgIn;
        }
        
        /// <summary>
        /// Ten members have a case; the rest, such as GLMSendDataDone or xColourAttribute, reach
        /// default and throw NotImplementedException with the member name, for example GLMObject
        /// type : xColourAttribute.
        /// </summary>
        public static object Get(GLMObjectType objType)
        {
            switch (objType)
            {
                case GLMObjectType.GLMConnect:
                    return new GLMConnect();
                case GLMObjectType.GLMConnectDone:
                    return new GLMConnectDone();
                case GLMObjectType.GLMGetData:
                    return new GLMGetData();
                case GLMObjectType.GLMGetDataDone:
                    return new GLMGetDataDone();
                case GLMObjectType.xSpecialColumns:
                    return new xSpecialColumns();
                case GLMObjectType.xColumn:
                    return new xColumn();
                case GLMObjectType.xDR:
                    return new xDR();
                case GLMObjectType.GLMSendData:
                    return new GLMSendData();
                case GLMObjectType.GLMSendAttributes:
                    return new GLMSendAttributes();
                case GLMObjectType.GLMGetViewList:
                    return new GLMGetViewList();
                default:
                    throw new NotImplementedException("GLMObject type : " + objType.ToString());
            }
        }

    }


    #endregion

    public static class Utility
    {
        public static string GenerateAliasName(string OrigName)
        {
            return OrigName;
        }

        public static string ToGLMType(string _inType)
        {
            // Lower-casing and removing every system. turns System.Int32 into int32, which maps to
            // Numeric; integer and floating names give Numeric, and everything else, including
            // bool and unlisted names like datetime, gives Text. A null input throws
            // NullReferenceException.
            _inType = _inType.ToLower().Replace("system.", "");
            switch (_inType)
            {
                case "string":
                    return "Text";
                case "text":
                    return "Text";
                case "double":
                    return "Numeric";
                case "decimal":
                    return "Numeric";
                case "float":
                    return "Numeric";
                case "int":
                    return "Numeric";
                case "int32":
                    return "Numeric";
                case "int64":
                    return "Numeric";
                case "long":
                    return "Numeric";
                case "short":
                    return "Numeric";
                case "bool":
                    return "Text";
                case "boolean":
                    return "Text";
                default:
                    return "Text";
            }
        }
    }
}
