/*
 * Defines a single enum whose members name kinds of RenneRo constants.
 */
using Neusoft.HISFC.Models.RADT;
using Neusoft.HISFC.Models.Base;
namespace HISPre.Bussiness.ServiceForRenneRo
{
    /// <summary>
    /// Members get the values 0 and 1 by declaration order, so reordering them changes their
    /// values.
    /// </summary>
    public enum ConstantRenneRo
    {
        RenneRo_CardType, //卡类型
        RenneRo_Sex //性别
    }
    
}
