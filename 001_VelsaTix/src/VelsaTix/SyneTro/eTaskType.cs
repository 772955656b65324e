/*
 * Values are explicit and sparse: 1, 2 and 5 name no member, so casting any of them yields an
 * unnamed value.
 */
namespace VelsaTix.SyneTro {    
    public enum eTaskType {        
        None = 0,        
        SendEmail = 3,        
        StartProgram = 4,                
        ReloadSurvey  = 6,         
        EmptyRecycleBin  = 7,         
        InvertAndReload = 8,    
        GenerateSurveyStructure = 9,    
        ReloadSurveyData = 10
    }
}
