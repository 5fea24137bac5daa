namespace MelraLin.MotionCatalyst.DomainModel.Analysis
{    
    //For Force Vectors and CoPVectors
    public enum DataVisualsArrowSizeEnum
    {
        Small = 1,
        Medium = 2,
        Large = 3
    }

}
