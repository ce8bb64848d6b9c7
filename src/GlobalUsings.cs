// The namespaces that the project's files take as imported in every file: the maker's platform
// and the project's own core namespaces.
global using CLDBCommon;
global using CESTBase;
global using static CESTBase.CESEnum;
global using ESCore3;
global using ESW.CSTR.RT;
global using Es.Types;
global using ESBasic;
global using ESBasic.Helpers;
global using GarsaLio.Utility.ESWebCore;
global using GarsaLio.Utility.GarsaLioCore;
