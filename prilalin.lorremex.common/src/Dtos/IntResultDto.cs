namespace prilalin.lorremex.common.Dtos {
    public class IntResultDto {

        /// <summary>
        /// The private getter means only this class can read the value back.
        /// </summary>
        public int Result { private get; set; }
        
        public IntResultDto(int result) {
            Result = result;
        }
    }
}
